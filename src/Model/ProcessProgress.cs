/*
 * Progress figures, each nullable so an unset value differs from zero.
 */
namespace TELTATRO.ConsoleCatapultCompilerKit.Model
{
    public class ProcessProgress
    {
        public int? Value { get; set; }

        public int? MaxValue { get; set; }

        public int? Dx { get; set; }
    }
}
