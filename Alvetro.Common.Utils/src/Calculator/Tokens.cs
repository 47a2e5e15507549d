/*
 * Token codes for the Calculator namespace; here 128 is Letter and 137 String, unlike the Scripter
 * Tokens enum, so the two sets don't mix.
 */
#pragma warning disable 1591

namespace Alvetro.Common.Utils.Calculator
{
  /// <summary>
  /// Gardens Point Parser Generator
  /// </summary>
  public enum Tokens {
    error=126,EOF=127,Letter=128,Number=129,Integer=130,
    DBL=131,IF=132,ELSE=133,FOR=134,WHILE=135,
    Function=136,String=137,StrFnc=138,UMINUS=139,FN=140,
    LT=141,THEN=142,};
}


#pragma warning restore 1591
