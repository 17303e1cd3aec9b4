/*
 * Fetches strings by numeric ID and a text argument, passing typeof(S) so StringManager resolves
 * them against this class; one overload also takes a StringList of languages.
 */
using System.CodeDom.Compiler;
using TELTATRO;
using TELTATRO.CoreKit;

//
// Static class to manage strings built from a
// string StringList
//

namespace TELTATRO.ConsoleCatapultCompilerKit
{
    abstract internal class S: StringManager
    {

        static public string Get(int id, string s) {
            return StringManager.Get(typeof(S),id, s);
        }

        static public string Get(StringList langs, int id, string s) {
            return StringManager.Get(langs,typeof(S), id, s);
        }

        static public string GetSL(int id, string s) {
            return StringManager.GetSL(typeof(S), id, s);
        }

    }
}
