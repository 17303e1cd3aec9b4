/*
 * Holds three nullable integers as a settable data object; null leaves each unset.
 */
namespace TELTATRO.ConsoleCatapultCompilerKit.Model
{
  public class BuildProgress
  {
    public int? Value
    {
      get;
      set;
    }
    public int? MaxValue
    {
      get;
      set;
    }
    public int? Dx
    {
      get;
      set;
    }

   
  }
}
