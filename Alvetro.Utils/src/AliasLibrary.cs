/*
 * Keeps an ordered list of alias/real string pairs and rewrites text in either direction by
 * substring replacement, applying every pair in the order it was added.
 */
namespace Alvetro.Utils {
  using System.Collections.Generic;
  public class AliasLibrary {
    public string getReal(string alias) {
      string result = alias;
      // Each pair rewrites the previous pair's output, so pairs chain: with ("a","b") then
      // ("b","c"), getReal("a") gives "c".
      foreach (var pair in aliases) {
        result = result.Replace(pair.alias, pair.real);
      }
      return result;
    }
    public string getAlias(string real) {
      string result = real;
      foreach (var pair in aliases) {
        result = result.Replace(pair.real, pair.alias);
      }
      return result;
    }
    public void Add(string alias, string real) {
      aliases.Add(new Alias(alias, real));
    }

    public string firstAlias() {
      // Returns empty rather than throwing when no pair exists.
      if (aliases.Count == 0) return string.Empty;
      return aliases[0].alias;
    }

    public class Alias {
      public string alias;
      public string real;
      public Alias(string alias, string real) {
        this.alias = alias;
        this.real = real;
      }
    }
    private List<Alias> aliases = new List<Alias>();

    public IEnumerable<string> iterateAliases() {
      foreach (var item in aliases) yield return item.alias;
    }
  }
}
