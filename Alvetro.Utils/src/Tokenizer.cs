/*
 * Splits a line on spaces, commas, semicolons and tabs, collapsing runs of separators and ignoring
 * leading and trailing ones. It copies the text into a reusable buffer, compacts it with a marker
 * character between tokens, and splits on that marker.
 */
using System;

namespace Alvetro.Utils
{
  public class Tokenizer
  {
    public string[] TokenizeLine(string s)
    {
      if (s.Length > _str.Length) 
        _str = new char[s.Length];
      
      s.CopyTo(0, _str, 0, s.Length);
      
      var length = 0;
      var flag = true;
      for (var index = 0; index < s.Length; ++index)
      {
        if (_str[index] == ' ' || _str[index] == ',' || _str[index] == ';' || _str[index] == '\t')
        {
          if (!flag)
            _str[length++] = '¤';
          
          flag = true;
        }
        else
        {
          flag = false;
          _str[length++] = _str[index];
        }
      }
      
      // Drops the marker left by trailing separators, so "a, b;" becomes "a¤b" and yields ["a",
      // "b"].
      if (flag && length > 0)
        --length;
      
      var str = new string(_str, 0, length);
      
      return str.Split(new[]{'¤'});
    }

    private char[] _str = new char[1000];
  }
}
