using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MelnoTec.DMS
{
  /// <summary>
  /// Eine Datenklasse, die den Syntax f端r die Datenbanksuche beschreibt.
  /// Zum Beschreiben der Bedingungen wird ein Baum von Datenobjekten aufgebaut,
  /// die die auszuf端hrenden Vergleiche beschreiben. Die Daten d端rfen bei der Suche
  /// nicht ver辰ndert werden.
  /// Diese Datenklasse dient als Input f端r die jeweils vom System benutzen
  /// Suchfunktionen /-schnittstellen.
  /// </summary>
  internal abstract class SearchExpression
  {
    /// <summary>
    /// Speicherplatz f端r einen anwendungsspezifischen Tag
    /// </summary>
    public object Tag;


    /// <summary>
    /// Erzeugt eine Kopie dieser Abfage.
    /// </summary>
    /// <returns>Eine Kopie des Abfrageobjekts.</returns>
    public abstract SearchExpression MakeCopy();


    /// <summary>
    /// Ausgabe einer Zeichenkettenrepräsentation.
    /// </summary>
    /// <param name="visible">zeige nur sichtbare bedeutsame Zeichen an</param>
    /// <returns>String repräsentation</returns>
    public abstract string ToString(bool visible);


    /// <summary>
    /// Characters allowed directly before or after a quoted phrase; any other neighbour makes
    /// QuotionMarkParser throw, so "abc"def is rejected while "abc" def, -"abc" or "abc"$ pass.
    /// </summary>
    static private List<char> specials = new List<char>() { ' ', ':', '&', '|', '(', ')', '-', '<', '>', '=', '$' };


    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>
    /// A string that represents the current object.
    /// </returns>
    public override string ToString()
    {
      return ToString(false);
    }


    /// <summary>
    /// Wandelt einen Operator String in einen Enum.
    /// </summary>
    /// <param name="op">senden Operstor String.</param>
    /// <returns>Wert des Enum im Erfolgsfall, ansonsten <c>EQU</c>.</returns>
    static private Operator StringToOperator(string op)
    {
      // Only these exact strings are recognised; anything else, including "=" and the empty
      // string, yields EQU.
      if (op == "<")
        return Operator.LSS;
      else if (op == "<=")
        return Operator.LEQ;
      else if (op == ">")
        return Operator.GTR;
      else if (op == ">=")
        return Operator.GEQ;
      else if (op == "-")
        return Operator.NOT;
      else
        return Operator.EQU;
    }


    /// <summary>
    /// Wandelt einen enum, der einen Operator beschreibt in einen String.
    /// </summary>
    /// <param name="op">der zu wandelende Operator.</param>
    /// <returns>Operator als String, der leere im Fehlerfall.</returns>
    static public string OperatorToString(Operator op)
    {
      switch (op)
      {
        case Operator.LSS:
          return "<";

        case Operator.LEQ:
          return "<=";

        case Operator.GTR:
          return ">";

        case Operator.GEQ:
          return ">=";

        case Operator.NOT:
          return "-";

        case Operator.EQU:
          return "=";

        default:
          return string.Empty;
      }
    }


    /// <summary>
    /// Converts an operator enum value to a string.
    /// </summary>
    /// <param name="op">the operator to convert</param>
    /// <returns>operator as string, or empty string in case it could not be converted</returns>
    static public string OperatorToDisplayString(Operator op)
    {
      // Unlike OperatorToString, EQU maps to the empty string, so a display form such as
      // Name:Value carries no visible "=".
      switch (op)
      {
        case Operator.LSS:
          return "<";

        case Operator.LEQ:
          return "<=";

        case Operator.GTR:
          return ">";

        case Operator.GEQ:
          return ">=";

        case Operator.NOT:
          return "-";

        case Operator.EQU:
          return string.Empty;

        default:
          return string.Empty;
      }
    }


    /// <summary>
    /// Kehrt die Aussage des Operators um: Aus einem '>' Ausdruck wird
    /// z.B. ein '<=' Ausdruck.
    /// </summary>
    /// <param name="op">der zu wandelnde Operator.</param>
    /// <returns>Der invertierte Operator.</returns>
    static private Operator InvertOperator(Operator op)
    {
      // Every comparison maps to its complement (LSS to GEQ, GTR to LEQ) and EQU and NOT swap; an
      // unknown value falls back to NOT.
      switch (op)
      {
        case Operator.LSS:
          return Operator.GEQ;

        case Operator.LEQ:
          return Operator.GTR;

        case Operator.GTR:
          return Operator.LEQ;

        case Operator.GEQ:
          return Operator.LSS;

        case Operator.NOT:
          return Operator.EQU;

        case Operator.EQU:
          return Operator.NOT;

        default:
          return Operator.NOT;
      }
    }


    /// <summary>
    /// Arithmetische Vergleichsoperatoren.
    /// </summary>
    public enum Operator
    {
      /// <summary>Gleichheit.</summary>
      EQU,

      /// <summary>Kleinerrelation.</summary>
      LSS,

      /// <summary>Kleiner-gleich-relation.</summary>
      LEQ,

      /// <summary>Großerrelation.</summary>
      GTR,

      /// <summary>Größer-gleich-relation.</summary>
      GEQ,

      /// <summary>Ungleichheit.</summary>
      NOT
    }


    /// <summary>
    /// Parst einen Ausdruck ein und wandelt ihn in eine Suchabfrage um.
    /// </summary>
    /// <param name="input">der einzulesende Ausdruck</param>
    /// <param name="names">map of guids and names</param>
    /// <returns>eine Such-Abfrage.</returns>
    public static SearchExpression Parse(string input, Dictionary<string, string> names)
    {
      // Maps placeholder names such as "[0]" to the expressions already parsed; the placeholder's
      // number is the count of entries at the time it is made, so entries must only ever be added,
      // never removed.
      Dictionary<string, SearchExpression> parts = new Dictionary<string, SearchExpression>();

      // Überflüssige Zeichen entfernen.
      input = input.Replace("˜", string.Empty)
                   .Replace("\r", string.Empty)
                   .Replace("\n", string.Empty);

      // A null result means the input was empty or held only whitespace and removed characters.
      SearchExpression result = SearchExpression.Parse(input, ref parts, names);
      if (result == null) return null;
      // A query made of a single negation cannot run on its own, so it is rejected both before and
      // after normalisation, since normalisation can turn an AND of negations into one outer NOT.
      if (result is Not) throw new SearchException(-217);

      result = SearchExpression.FixNotAndOrCorrectness(result);
      if (result is Not) throw new SearchException(-217);

      return result;
    }


    /// <summary>
    /// Parst den EIngabestring und bildet einen Ausdruck aus Such-Objekten
    /// </summary>
    /// <param name="input">der Eingabestring</param>
    /// <param name="parts">die bereits vorhandenen Klammerparts</param>
    /// <param name="aliase">Abbildungslist der Metadatenschlüssel</param>
    /// <returns>die Such-Abfrage</returns>
    private static SearchExpression Parse(string input, ref  Dictionary<string, SearchExpression> parts, Dictionary<string, string> aliase)
    {
      // The order of the steps below matters: quoted phrases go first so their inner spaces,
      // colons and brackets are not taken as syntax, then field comparisons, then brackets, then
      // OR before AND so that OR binds weaker.
      input = input.Trim();
      if (string.IsNullOrEmpty(input)) return null;

      // Verarbeitet die Anführungszeichen.
      QuotionMarkHandler(ref input, '"', '"', ref parts, SearchExpression.QuotionMarkParser, aliase, -220, -220);

      // Metadatenangaben, die als 'Name : Operator Value' angegeben werden.
      bool found = true;
      // Each pass replaces one "Key:Value" with a placeholder; the loop ends once no colon remains
      // in the input.
      while (found)
        found = SearchExpression.Metadata.Process(ref input, ref parts, aliase);

      // Klammerausdrücke einfügen
      QuotionMarkHandler(ref input, '(', ')', ref parts, SearchExpression.GroupParser, aliase, -210, -211);

      // ODER-Ausdrücke verarbeiten
      SearchExpression result = SearchExpression.Or.Process(ref input, ref parts, aliase);
      // Or.Process splits at the first '|' and parses both sides recursively, so "a b | c" becomes
      // (a & b) | c.
      if (result != null) return result;

      // Nach UND-Ausdrücken filtern
      result = SearchExpression.And.Process(ref input, ref parts, aliase);
      if (result != null) return result;

      // Kann ja vorkommen ....
      if (string.IsNullOrEmpty(input)) return null;

      // NICHT-Ausdrücke
      if (input.StartsWith("-"))
        return new SearchExpression.Not(Parse(input.Substring(1), ref parts, aliase));

      // existiert der Teil in einem Klammerausdruck ?
      if (parts.ContainsKey(input))
        return parts[input];

      // Passing null for wordSearchTotal lets a trailing '$' or '*' on each word decide the match
      // mode.
      return SearchExpression.Var.Process(input, ref parts, null);
    }


    /// <summary>
    /// Replaces a quoted phrase with a "[n]" placeholder; the returned length covers both quote
    /// characters and, when the phrase is followed by '$', that marker too, so "abc"$ is removed as
    /// a whole.
    /// </summary>
    public static SearchExpression QuotionMarkParser(
                                          char? before,
                                          char? after,
                                          string input,
                                          ref Dictionary<string, SearchExpression> parts,
                                          Dictionary<string, string> names,
                                          out string name,
                                          out string replacementText,
                                          out int length)
    {
      length = input.Length + 2;

      // A quote glued to a letter, as in ab"cd", is an error rather than being split silently.
      if (before.HasValue && !specials.Contains(before.Value))
      {
        throw new SearchException(-208, before.Value.ToString());
      }
      if (after.HasValue && !specials.Contains(after.Value))
      {
        throw new SearchException(-209, after.Value.ToString());
      }

      
      bool wordSearch = after.HasValue && after.Value == '$';
      // A following ':' marks the phrase as a field name, which lifts the special-character check
      // in ProcessWord.
      SearchExpression result = SearchExpression.Var.Process(input, ref parts, wordSearch, true, after.GetValueOrDefault() == ':');
      // Computed before the handler adds the entry, so the first placeholder is "[0]", the next
      // "[1]", and so on.
      name = string.Format("[{0}]", parts.Count);
      replacementText = name;
      if (wordSearch)
        length++;

      return result;
    }


    /// <summary>
    /// Wird zur Bearbeitung von Gruppierungen aufgerufen.
    /// </summary>
    /// <param name="before">char before group</param>
    /// <param name="after">char directly after group</param>
    /// <param name="input">input text</param>
    /// <param name="parts">defined parts</param>
    /// <returns>parsed Expression</returns>
    public static SearchExpression GroupParser(
                                          char? before,
                                          char? after,
                                          string input,
                                          ref Dictionary<string, SearchExpression> parts,
                                          Dictionary<string, string> names,
                                          out string name,
                                          out string replacementText,
                                          out int length)
    {
      // The length covers the two bracket characters; the bracketed text is parsed recursively
      // with the same parts dictionary.
      length = input.Length + 2;

      SearchExpression result = SearchExpression.Parse(input, ref parts, names);
      name = string.Format("[{0}]", parts.Count);
      replacementText = string.Empty;
      // Surrounding spaces keep the placeholder apart from its neighbours so it splits as its own
      // AND operand; after a '-' the leading space is left out so "-(a b)" becomes "-[n] " and
      // still reads as a negation.
      if (!before.HasValue || before.Value != '-') replacementText = " ";
      replacementText += name + " ";

      return result;
    }


    /// <summary>
    /// Ersetz die Klammerausdrücke auf oberster Ebene durch die Namen der
    /// Klammerausdrücke, damit der Parser nicht mehr feststellt, daß es Klammern
    /// gibt.
    /// </summary>
    /// <param name="input">der Ausdruck.</param>
    /// <param name="startChar">öffnendes Zeichen.</param>
    /// <param name="endChar">EndeZeichen</param>
    /// <param name="parts">die gefundenen Klammergebilde</param>
    /// <param name="parser">the parser</param>
    /// <param name="aliase">Abbildung der MEtadatenschlüssel zur außenwirksamen Darstellung</param>
    /// <param name="lackCode">Code des Fehlers</param>
    /// <param name="tooMuchCode">Code des Fehlers</param>
    private static void QuotionMarkHandler(ref string input, char startChar, char endChar, ref Dictionary<string, SearchExpression> parts, QuotionMarkParserDelegate parser, Dictionary<string, string> aliase, int lackCode, int tooMuchCode)
    {
      // Handles top-level pairs one at a time from the left; each pass rewrites the input, so the
      // search starts again from the beginning.
      int first;
      bool end = false;
      do
      {
        first = input.IndexOf(startChar);
        if (first < 0)
          break;

        end = false;
        int countGroups = 0;
        // Nested opening characters are counted so that "(a (b) c)" closes at the outer ')'. For
        // quotes the start and end characters are the same, so the end check comes first and the
        // first following quote always closes.
        for (int i = first + 1; i < input.Length; i++)
          if (input[i] == endChar)
          {
            if (countGroups > 0)
            {
              countGroups--;
              continue;
            }
            end = true;

            // den Klammerausdruck abhandeln
            string partText = input.Substring(first + 1, i - (first + 1));

            char? before = null;
            if (first > 0)
              before = input[first - 1];
            char? after = null;
            if (i < input.Length - 1)
              after = input[i + 1];

            string name;
            string repText;
            int removeLength;

            SearchExpression part = parser(before, after, partText, ref parts, aliase, out name, out repText, out removeLength);

            // der Klammerausdruck ist i.O.
            if (part != null)
            {
              // 'first' ist die Anfangsposition, 'removeLength' die Länge
              // des zu ersetzenden Ausdrucks.
              input = input.Remove(first, removeLength);
              input = input.Insert(first, repText);
              parts.Add(name, part);

              break;
            }
            // A null part (for example "()") is dropped from the input without leaving a
            // placeholder.
            input = input.Remove(first, removeLength);
            break;
          }
          else if (input[i] == startChar)
            countGroups++;

        // No matching end character was found after an opening one.
        if (!end)
          throw new SearchException(tooMuchCode, endChar.ToString());
      }
      while (true);

      // An end character left over once every pair has been replaced has no opening partner.
      if (input.IndexOf(endChar) >= 0)
        throw new SearchException(lackCode, startChar.ToString());
    }


    /// <summary>
    /// Wandelt einen ungültigen Ausdruck in einen semantisch gleichwertigen,
    /// aber mathematisch korrekten Ausdruck um.
    /// </summary>
    /// <param name="ex">der zu korrigierende Ausdruck.</param>
    /// <returns>der korrigierte Ausdruck.</returns>
    private static SearchExpression FixNotAndOrCorrectness(SearchExpression ex)
    {
      // Normalises the tree so that negations never sit directly inside an AND or OR alongside
      // each other unresolved: double negations cancel, an AND made only of NOTs becomes NOT(OR
      // ...), and an OR holding any NOT becomes NOT(AND ...) by De Morgan. Var and Metadata are
      // returned unchanged; the AND and OR nodes are changed in place.
      if (ex is SearchExpression.Var)
        return ex;

      else if (ex is SearchExpression.Not)
      {
        SearchExpression inner;
        inner = FixNotAndOrCorrectness(((SearchExpression.Not)ex).Inner);
        // NOT(NOT x) collapses to x.
        if (inner is SearchExpression.Not)
          return ((SearchExpression.Not)inner).Inner;
        else
          return new SearchExpression.Not(inner);
      }

      else if (ex is SearchExpression.And)
      {
        bool notOnly = true;
        SearchExpression.And temp = (SearchExpression.And)ex;
        for (int i = 0; i < temp.Inner.Count; i++)
        {
          temp.Inner[i] = FixNotAndOrCorrectness(temp.Inner[i]);

          // A nested AND is flattened into this one: its first child takes its slot and the rest
          // are appended, and these appended children are visited later in the same loop.
          if (temp.Inner[i] is SearchExpression.And)
          {
            SearchExpression.And inside = temp.Inner[i] as SearchExpression.And;
            if (inside.Inner.Count == 0)
            {
              temp.Inner.RemoveAt(i);
              i--;
              continue;
            }
            // Index i now holds the first inner child, which the NOT check below inspects; it was
            // already normalised inside the nested call.
            temp.Inner[i] = inside.Inner[0];
            for (int k = 1; k < inside.Inner.Count; k++)
              temp.Inner.Add(inside.Inner[k]);
          }

          if (!(temp.Inner[i] is SearchExpression.Not))
            notOnly = false;
        }

        // Example: -a & -b becomes -(a | b). The whole expression then becomes a NOT, which Parse
        // rejects if it is at the top.
        if (notOnly)
        {
          SearchExpression.Or or = new SearchExpression.Or();
          for (int i = 0; i < temp.Inner.Count; i++)
            or.Inner.Add(((SearchExpression.Not)(temp.Inner[i])).Inner);
          return new SearchExpression.Not(or);
        }
        return ex;
      }

      else if (ex is SearchExpression.Or)
      {
        bool containsNot = false;
        SearchExpression.Or temp = (SearchExpression.Or)ex;
        for (int i = 0; i < temp.Inner.Count; i++)
        {
          temp.Inner[i] = FixNotAndOrCorrectness(temp.Inner[i]);

          // Nested ORs are flattened in the same way as nested ANDs above.
          if (temp.Inner[i] is SearchExpression.Or)
          {
            SearchExpression.Or inside = temp.Inner[i] as SearchExpression.Or;
            if (inside.Inner.Count == 0)
            {
              temp.Inner.RemoveAt(i);
              i--;
              continue;
            }
            temp.Inner[i] = inside.Inner[0];
            for (int k = 1; k < inside.Inner.Count; k++)
              temp.Inner.Add(inside.Inner[k]);
          }

          if (temp.Inner[i] is SearchExpression.Not)
            containsNot = true;
        }

        // Example: a | -b becomes -(-a & b); every child is inverted, and existing NOTs are
        // unwrapped rather than wrapped twice.
        if (containsNot)
        {
          SearchExpression.And and = new SearchExpression.And();
          for (int i = 0; i < temp.Inner.Count; i++)
          {
            if (temp.Inner[i] is SearchExpression.Not)
              and.Inner.Add(((SearchExpression.Not)(temp.Inner[i])).Inner);
            else
              and.Inner.Add(new SearchExpression.Not(temp.Inner[i]));
          }
          return new SearchExpression.Not(and);
        }
        return ex;
      }
      return ex;
    }


    /// <summary>
    /// Repräsentiert eine Und-Verknüpfung von Ausdrücken.
    /// </summary>
    public class And : SearchExpression
    {
      /// <summary>
      /// Erzeugt eine neue Und-Verknüpfung mit zunächst leerer
      /// Ausdrucksliste.
      /// </summary>
      public And()
      {
        inner = new List<SearchExpression>();
      }


      /// <summary>
      /// Stückelt und-verknüfte <see cref="SearchExpression"/>s in einzelne Objekte auf.
      /// </summary>
      /// <param name="input">Ausgangssting. Der erkannte Teil wird aus ihm entfernt.</param>
      /// <param name="parts">Parts, die schon einmal Ausdrücke erzeugt haben</param>
      /// <returns>Der erzeugte Ausdruck bzw. null.</returns>
      public static SearchExpression Process(ref string input, ref Dictionary<string, SearchExpression> parts, Dictionary<string, string> names)
      {
        // An explicit '&' wins over a space; without one, the first space splits the input, and
        // the right side is parsed recursively so "a b c" becomes a & (b & c), flattened below.
        int spacePosition = input.IndexOf('&');
        if (spacePosition < 0)
          spacePosition = input.IndexOf(' ');
        if (spacePosition >= 0)
        {
          string first = input.Substring(0, spacePosition).Trim();
          string second = input.Substring(spacePosition + 1).Trim();
          // The whole input is consumed here; the caller returns the result without reading the
          // input again.
          input = string.Empty;

          // Operands that are exactly a placeholder are taken from parts directly instead of being
          // parsed again.
          SearchExpression exp1;
          if (parts.ContainsKey(first))
            exp1 = parts[first];
          else
            exp1 = SearchExpression.Parse(first, ref parts, names);

          SearchExpression exp2;
          if (parts.ContainsKey(second))
            exp2 = parts[second];
          else
            exp2 = SearchExpression.Parse(second, ref parts, names);

          // Both sides empty, as in a bare "&", is an error; one empty side, as in "a &", just
          // yields the other side.
          if (exp1 == null && exp2 == null)
            throw new SearchException(-55, "_&_");
          if (exp1 == null)
            return exp2;
          if (exp2 == null)
            return exp1;

          SearchExpression.And result = new SearchExpression.And();

          // Nested ANDs are merged into one flat list.
          if (exp1 is SearchExpression.And)
            result.inner.AddRange(((SearchExpression.And)exp1).inner);
          else
            result.inner.Add(exp1);

          if (exp2 is SearchExpression.And)
            result.inner.AddRange(((SearchExpression.And)exp2).inner);
          else
            result.inner.Add(exp2);

          return result;
        }
        return null;
      }


      /// <summary>
      /// Enthält die einzelnen Ausdrücke, die konjunktiv verknüpft
      /// werden. 
      /// </summary>
      /// <remarks>
      /// Die Ergebnistabelle der Konjunktion enthält nur Datensätze-Datensätze, die
      /// die Bedingungen aller Ausdrücke erfüllen.
      /// </remarks>
      private List<SearchExpression> inner;


      /// <summary>
      /// Gibt die einzelnen Ausdrücke zurück, die konjunktiv verknüpft
      /// werden. Die Ergebnistabelle der Konjunktion enthält nur Datensätze-Datensätze, die
      /// die Bedingungen aller Ausdrücke erfüllen.
      /// </summary>
      public List<SearchExpression> Inner
      {
        get { return inner; }
      }


      /// <summary>
      /// Erzeugt eine Kopie dieser Abfage.
      /// </summary>
      /// <returns>Eine Kopie des Abfrageobjekts.</returns>
      public override SearchExpression MakeCopy()
      {
        SearchExpression.And result = new SearchExpression.And();
        foreach (SearchExpression ex in this.Inner)
          result.Inner.Add(ex.MakeCopy());

        return result;
      }


      /// <summary>
      /// Ausgabe einer Zeichenkettenrepräsentation.
      /// </summary>
      /// <param name="visible">zeige nur sichtbare bedeutsame Zeichen an</param>
      /// <returns>String repräsentation</returns>
      public override string ToString(bool visible)
      {
        // An empty AND renders as an empty string, and a single child renders without brackets.
        if (Inner.Count < 1) return string.Empty;
        if (Inner.Count == 1) return Inner[0].ToString(visible);

        string result = "(";
        for (int index = 0; index < Inner.Count; index++)
        {
          if (index > 0) result += " & ";
          result += Inner[index].ToString(visible);
        }
        return result + ")";
      }
    }


    /// <summary>
    /// Stellt eine Metadaten-Operation dar
    /// </summary>
    public class Metadata : SearchExpression
    {
      /// <summary>
      /// Initialisiert die Instanz standardmäßig.
      /// </summary>
      public Metadata()
      {
        key = null;
        op = Operator.EQU;
        value = null;
      }

      /// <summary>
      /// Trennzeichen zwischen dem Schlüssel der Metadaten 
      /// und der eigentlichen Abfrage.
      /// </summary>
      private static char[] separators = new char[] { ' ', '&', '|', '*', '(', ')' };


      /// <summary>
      /// Der Schlüssel des Effektes
      /// </summary>
      string key;

      /// <summary>
      /// Der Schlüssel des Effektes
      /// </summary>
      public string Key
      {
        get { return key; }
        set { key = value; }
      }

      /// <summary>
      /// Der Anzeigename des Schlüssels
      /// </summary>
      string keyName;

      /// <summary>
      /// Der Anzeigename des Schlüssels
      /// </summary>
      public string KeyName
      {
        get { return keyName; }
        set { keyName = value; }
      }
     

      /// <summary>
      /// Die Art der logischen Verknüpfung.
      /// </summary>
      Operator op;

      /// <summary>
      /// Die Art der logischen Verknüpfung.
      /// </summary>
      public Operator Op
      {
        get { return op; }
        set { op = value; }
      }

      /// <summary>
      /// Der Vergleichsausdruck.
      /// </summary>
      SearchExpression value;

      /// <summary>
      /// Der Vergleichsausdruck.
      /// </summary>
      public SearchExpression Value
      {
        get { return value; }
        set { this.value = value; }
      }


      /// <summary>
      /// Gets the guid from the input name and the metadata name from the guid
      /// </summary>
      /// <param name="input">input could be guid or metadata name</param>
      /// <param name="names">map of guids and meta data names</param>
      /// <param name="key">the guid of the metadata</param>
      /// <param name="name">the name of the metadata</param>
      /// <exception cref="SearchException">thrown when the key could not be resolved</exception>
      public static void GetGUIDAndName(string input, Dictionary<string, string> names, out string key, out string name)
      {
        name = input;
        key = input;
        if (names != null)
        {
          bool isGuid;
          try
          {
            Guid tempKey;
            isGuid = Guid.TryParse(input, out tempKey);
          }
          catch (Exception)
          {
            isGuid = false;
          }

          if (isGuid)
          {
            key = input;
            try
            {
              name = names[key];
            }
            catch (Exception)
            {
              throw new SearchException(-213, input);
            }
          }
          else
          {
            name = input;
            key = input;
            bool found = false;
            foreach (KeyValuePair<string, string> tempkv in names)
            {
              if (tempkv.Value.ToLower() == name.ToLower())
              {
                key = tempkv.Key;
                found = true;
                break;
              }
            }
            if (!found)
            {
              throw new SearchException(-213, input);
            }
          }
        }
      }


      /// <summary>
      /// Finds the first "Key:Value" in the input, replaces it with a "[n]" placeholder and returns
      /// true; returns false when there is no colon or nothing usable was built.
      /// </summary>
      public static bool Process(ref string input, ref Dictionary<string, SearchExpression> parts, Dictionary<string, string> names)
      {
        int indexOfDoublePoint = input.IndexOf(':');
        if (indexOfDoublePoint >= 0)
        {
          // The key starts right after the last separator before the colon; a leading '-' is
          // skipped so "-Key:Value" leaves the '-' in the input as a negation of the placeholder.
          int indexOfMetadataKey = input.LastIndexOfAny(separators, indexOfDoublePoint) + 1;
          if (input[indexOfMetadataKey] == '-') indexOfMetadataKey++;

          // The value ends at the next separator, or at the end of the input. Since ' ' is a
          // separator, an unquoted value stops at the first space.
          int lastIndex = input.IndexOfAny(separators, indexOfDoublePoint);
          if (lastIndex == -1) lastIndex = input.Length;

          string metadataEffect = input.Substring(indexOfMetadataKey, lastIndex - indexOfMetadataKey);

          // The colon position becomes relative to the extracted text; zero means nothing stands
          // before the colon.
          indexOfDoublePoint -= indexOfMetadataKey;
          if (indexOfDoublePoint == 0)
            throw new SearchException(-221);

          string metadataKey = metadataEffect.Substring(0, indexOfDoublePoint).Trim();

          // A quoted key arrives as a placeholder; only a plain phrase is allowed there, and its
          // unparsed text is used as the key.
          if (parts.ContainsKey(metadataKey))
          {
            if (parts[metadataKey] is Var)
              metadataKey = ((Var)parts[metadataKey]).Text;
            else
              throw new SearchException(-201);
          }

          // Replaces the key with its resolved id and gives its display name; throws when a names
          // map is given and the key is unknown there.
          GetGUIDAndName(metadataKey, names, out metadataKey, out string name);

          string query = metadataEffect.Substring(indexOfDoublePoint + 1).TrimEnd(new char[] { });
          if (string.IsNullOrEmpty(query))
            throw new SearchException(-222);

          // This check can never be reached, because the one above already throws on an empty
          // value.
          if (string.IsNullOrEmpty(query))
            return false;

          string queryKey = "=";
          char queryChar;

          // Reads an optional leading operator: "<", "<=", ">" or ">=", or "-" for inequality;
          // with none the comparison is EQU.
          if (query.StartsWith("<") || query.StartsWith(">"))
          {
            queryChar = query[0];
            queryKey = queryChar.ToString();
            query = query.Substring(1);
            if (query.StartsWith("="))
            {
              queryKey += "=";
              query = query.Substring(1);
            }
          }
          else if (query.StartsWith("-"))
          {
            queryKey = "-";
            query = query.Substring(1);
          }

          SearchExpression queryValue;
          if (parts.ContainsKey(query))
          {
            SearchExpression val = parts[query];
            if (!(val is Var))
              throw new SearchException(-222);
            queryValue = val;
          }
          else
          {
            // A second colon in the value, as in "a:b:c", is rejected rather than read as a nested
            // comparison.
            if (query.IndexOf(':') >= 0) throw new SearchException(-203);

            queryValue = SearchExpression.Var.Process(query, ref parts, null);
          }

          if (queryValue == null)
            return false;

          if (string.IsNullOrEmpty(metadataKey)) return false;

          var expression = new Metadata();
          expression.key = metadataKey;
          expression.keyName = name;
          expression.value = queryValue;
          expression.op = StringToOperator(queryKey);

          SearchExpression result;
          // Inequality is stored as NOT around an EQU comparison, so the tree has one form of
          // negation only.
          if (expression.op == Operator.NOT)
          {
            expression.op = Operator.EQU;
            result = new Not(expression);
          }
          else
            result = expression;

          // The placeholder number equals the count of entries before this one is added, which
          // keeps it unique.
          string newQuery = string.Format("[{0}]", parts.Count);

          // Only the "Key:Value" text is replaced, so any '-' skipped before the key stays in
          // front of the placeholder.
          input = input.Remove(indexOfMetadataKey, metadataEffect.Length);
          input = input.Insert(indexOfMetadataKey, newQuery);
          parts.Add(newQuery, result);

          return true;
        }
        return false;
      }


      /// <summary>
      /// Ausgabe einer Zeichenkettenrepräsentation.
      /// </summary>
      /// <param name="visible">zeige nur sichtbare bedeutsame Zeichen an</param>
      /// <returns>String repräsentation</returns>
      public override string ToString(bool visible)
      {
        if (visible)
        {
          // The closing quote is appended only after a key containing a space; no opening quote is
          // written.
          return
            string.Format("{0}{1}{2}{3}",
            this.keyName, SearchExpression.OperatorToDisplayString(op), value.ToString(),
            this.keyName.Contains(" ") ? "\"" : string.Empty);
        }
        else
        {
          return
            string.Format("{0}{1}{2}{3}",
            this.key, SearchExpression.OperatorToDisplayString(op), value.ToString(),
            this.key.Contains(" ") ? "\"" : string.Empty);
        }
      }

      /// <summary>
      /// Erzeugt eine Kopie dieser Abfage.
      /// </summary>
      /// <returns>Eine Kopie des Abfrageobjekts.</returns>
      public override SearchExpression MakeCopy()
      {
        return new Metadata() { key = this.key, keyName = this.keyName, op = this.op, value = this.value?.MakeCopy() };
      }
    }


    /// <summary>
    /// Repräsentiert eine negierte Abfrage.
    /// </summary>
    public class Not : SearchExpression
    {
      /// <summary>
      /// Initialisiert eine Instanz und negiert den &uuml;bergebenen Ausdruck.
      /// </summary>
      /// <param name="expr">Der zu negierende Ausdruck.</param>
      public Not(SearchExpression expr)
      {
        Inner = expr;
      }

      /// <summary>
      /// Der negierte Ausdruck.
      /// </summary>
      public SearchExpression Inner;


      /// <summary>
      /// Erzeugt eine Kopie dieser Abfage.
      /// </summary>
      /// <returns>Eine Kopie des Abfrageobjekts.</returns>
      public override SearchExpression MakeCopy()
      {
        // Throws when Inner is null, whereas ToString copes with a null Inner.
        return new SearchExpression.Not(Inner.MakeCopy());
      }


      /// <summary>
      /// Ausgabe einer Zeichenkettenrepräsentation.
      /// </summary>
      /// <param name="visible">zeige nur sichtbare bedeutsame Zeichen an</param>
      /// <returns>String repräsentation</returns>
      public override string ToString(bool visible)
      {
        if (Inner == null)
          return string.Empty;

        return @"-" + Inner.ToString(visible);
      }
    }


    /// <summary>
    /// Stellt eine Oder-Verknüpfung von Ausdrücken dar.
    /// </summary>
    public class Or : SearchExpression
    {
      /// <summary>
      /// Initialisiert die Instanz mit einer leeren Ausdruckcollection.
      /// </summary>
      public Or()
      {
        this.inner = new List<SearchExpression>();
      }


      /// <summary>
      /// Parst durch | getrennte Ausdrücke durch Bildung
      /// eines ODER-Ausdruckes auf.
      /// </summary>
      /// <param name="input">Ausgangssting. Der erkannte Teil wird aus ihm entfernt.</param>
      /// <param name="parts">Parts die schon einmal geparst wurde</param>
      /// <returns>Der erzeugte Ausdruck bzw. null.</returns>
      public static SearchExpression Process(ref string input,
                                             ref Dictionary<string, SearchExpression> parts,
                                             Dictionary<string, string> names)
      {
        // Splits at the first '|'; the right side is parsed recursively, so "a | b | c" is built
        // as a | (b | c) and then flattened below.
        int pipePosition = input.IndexOf('|');
        if (pipePosition >= 0)
        {
          string first = input.Substring(0, pipePosition).Trim();
          string second = input.Substring(pipePosition + 1).Trim();
          input = string.Empty;

          SearchExpression exp1;
          if (parts.ContainsKey(first))
            exp1 = parts[first];
          else
            exp1 = SearchExpression.Parse(first, ref parts, names);

          SearchExpression exp2;
          if (parts.ContainsKey(second))
            exp2 = parts[second];
          else
            exp2 = SearchExpression.Parse(second, ref parts, names);

          // A bare "|" is an error; one empty side yields the other side alone.
          if ((exp1 == null) && (exp2 == null))
            throw new SearchException(-56, "_|_");

          if (exp1 == null)
            return exp2;

          if (exp2 == null)
            return exp1;

          SearchExpression.Or result = new SearchExpression.Or();

          if (exp1 is SearchExpression.Or)
            result.inner.AddRange(((SearchExpression.Or)exp1).inner);
          else
            result.inner.Add(exp1);

          if (exp2 is SearchExpression.Or)
            result.inner.AddRange(((SearchExpression.Or)exp2).inner);
          else
            result.inner.Add(exp2);

          return result;
        }
        return null;
      }


      /// <summary>
      /// Enthält die Ausdrücke, die disjunktiv verknüpft
      /// werden. 
      /// </summary>
      /// <remarks>
      /// Die Ergebnistabelle der Disjunktion enthält die Datensätze, die
      /// die Bedingung mindestens eines Ausdrucks erfüllen.
      /// </remarks>
      private List<SearchExpression> inner;

      
      /// <summary>
      /// Gibt die Ausdrücke zurück, die disjunktiv verknüpft
      /// werden. 
      /// </summary>
      /// <remarks>
      /// Die Ergebnistabelle der Disjunktion enthält die Datensätze, die
      /// die Bedingung mindestens eines Ausdrucks erfüllen.
      /// </remarks>
      public List<SearchExpression> Inner
      {
        get { return inner; }
      }

      
      /// <summary>
      /// Erzeugt eine Kopie dieser Abfage.
      /// </summary>
      /// <returns>Eine Kopie des Abfrageobjekts.</returns>
      public override SearchExpression MakeCopy()
      {
        SearchExpression.Or result = new SearchExpression.Or();
        foreach (SearchExpression ex in this.Inner)
          result.Inner.Add(ex.MakeCopy());

        return result;
      }


      /// <summary>
      /// Ausgabe einer Zeichenkettenrepräsentation.
      /// </summary>
      /// <param name="visible">zeige nur sichtbare bedeutsame Zeichen an</param>
      /// <returns>String repräsentation</returns>
      public override string ToString(bool visible)
      {
        if (Inner.Count < 1) return string.Empty;
        if (Inner.Count == 1) return Inner[0].ToString(visible);

        string result = "(";
        for (int index = 0; index < Inner.Count; index++)
        {
          if (index > 0) result += " | ";
          result += Inner[index].ToString(visible);
        }
        return result + ")";
      }
    }


    /// <summary>
    /// Verwaltet die Textsuche eines einzelnen Wortes. Bedeutet, daß hier eventuell auch vorher
    /// eingeklammerte Suchzweige (aus einem komplexeren Ausdruck) eingehen.
    /// </summary>
    /// <remarks>
    /// Sonderzeichen:
    /// <list type="table">
    /// <item><term>:</term><description>Trenner zwischen Feld und Suchtext.</description></item>
    /// <item><term>(</term><description>Klammer auf (am Anfang).</description></item>
    /// <item><term>)</term><description>Klammer zu (am Ende).</description></item>
    /// <item><term>space</term><description>Trenner</description></item>
    /// </list>
    /// 
    /// </remarks>
    public class Var : SearchExpression
    {
      /// <summary>
      /// Initialisiert die Var-Instanz standardmäßig.
      /// </summary>
      public Var()
      {
      }


      /// <summary>
      /// Characters refused inside a search word unless the word is a field name.
      /// </summary>
      private static char[] searchSpecialSigns = new char[] { '(', ')', '&', '|', '*', '?' };


      /// <summary>
      /// Wird von eventuell auftretenden WordSearches geschrieben und von
      /// der verarbeitenden Instanz gelesen.
      /// </summary>
      private bool wordSearch;

      /// <summary>
      /// Wenn <c>true</c>, hat der Suchausdruck durch ein nachgestelltes <c>$</c>-Zeichen die Semantik
      /// 'genau dieser Wortwert'. Der Initialwert ist <c>false</c>.
      /// </summary>
      public bool WordSearch
      {
        get { return wordSearch; }

      }
      private void SetWordSearch(bool cws)
      {
        wordSearch = cws;
      }


      /// <summary>
      /// Liste der Suchwörter.
      /// </summary>
      private List<string> words = new List<string>();


      string text = string.Empty;

      /// <summary>
      /// Wandeln den gegeben input-Ausdruck in ein Variablenobjekt.
      /// Sonderzeichen:
      /// <list type="table">
      /// <item><term>*</term><description>Platzhalter für einen oder mehrere Buchstaben nach dem Ausdruck.</description></item>
      /// <item><term>$</term><description>Suche nach genau diesem Wort.</description></item>
      /// </list>
      /// Der input-Ausdruck darf keine Trennzeichen und keine Platzhalter mitten im zu
      /// suchenden Ausdruck haben!
      /// </summary>
      /// <param name="input">die Eingabe</param>
      /// <param name="parts">die bisher geparsten Teile des Queries</param>
      /// <param name="wordSearchTotal">when true wordSearch is total not only begin and end.</param>
      /// <returns>die Query</returns>
      public static SearchExpression Process(string input,
                                            ref Dictionary<string, SearchExpression> parts,
                                            bool? wordSearchTotal,
                                            bool withinQuotionMarks = false,
                                            bool isFieldName = false)
      {
        Var result = new Var();
        result.text = input;

        // Unquoted text must start with a word character.
        if (!withinQuotionMarks && !new Regex(@"^([\w]+:?[\w]*[\s]*)+").IsMatch(input))
        {
          throw new SearchException(-223);
        }

        string[] group = input.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        bool wordSearch;
        foreach (string oneWord in group)
        {
          // The word-search flag is overwritten for every word, so the last word's setting is the
          // one kept.
          result.Keys.Add(ProcessWord(oneWord, parts, wordSearchTotal, isFieldName, out wordSearch));
          result.SetWordSearch(wordSearch);
        }
        return result;
      }


      /// <summary>
      /// Prüft, ob ein Sonderzeichen im Text vorkommt.
      /// </summary>
      /// <param name="query">der Text des Querys.</param>
      /// <param name="sign">das zu prüfende Zeichen.</param>
      private static void CheckSpecialSigns(string query, char sign)
      {
        if (query.IndexOf(sign) >= 0)
          throw new SearchException(-205, sign.ToString());
      }


      /// <summary>
      /// Parst ein Query auf spezielle Zeichen. Außer im Fall der Feldangabe
      /// führen Sonderzeichen im Text zu einem Fehler.
      /// </summary>
      /// <param name="query">der Text des Querys.</param>
      /// <param name="parts">Dictionary der Substrings</param>
      /// <param name="wordSearchTotal">wenn der Ausdruck wortweise ausgewertet wird, <c>true</c></param>
      private static string ProcessWord(string query,
                                        Dictionary<string, SearchExpression> parts,
                                        bool? wordSearchTotal,
                                        bool isFieldName,
                                        out bool wordSearch)
      {
        wordSearch = false;
        foreach (string key in parts.Keys)
        {
          // A word made of a placeholder plus one more character, such as "[0]$", has the
          // placeholder swapped for its text; a placeholder anywhere else in the word is an error.
          if (query.IndexOf(key) == 0 && key.Length == query.Length - 1)
          {
            query = parts[key]?.ToString() + query.Substring(key.Length);
          }
          else if (query.IndexOf(key) >= 0)
          {
            throw new SearchException(-204);
          }
        }

        if (!isFieldName)
        {
          foreach (char c in searchSpecialSigns)
          {
            CheckSpecialSigns(query, c);
          }
        }

        // A leading or trailing '*' is refused here, so a word that passes never ends in '*' and
        // always gets one appended below unless it ends in '$'.
        if (query.StartsWith(@"*") || query.EndsWith(@"*"))
          throw new SearchException(-224);

        if (!wordSearchTotal.HasValue)
        {
          // A trailing '$' asks for an exact word match and is removed; otherwise '*' is appended
          // for a prefix match, so "dok" becomes "dok*".
          if (query.EndsWith(@"$"))
          {
            query = query.Substring(0, query.Length - 1);
            wordSearch = true;
          }
          else if (!query.EndsWith(@"*"))
          {
            query = query + @"*";
            wordSearch = false;
          }
        }
        else
        {
          // With a fixed mode, as for quoted phrases, the markers '*' and '$' inside the text are
          // errors, and non-exact search gets a trailing '*'.
          wordSearch = wordSearchTotal.Value;

          // wordSearch verbietet * und $.
          if (query.IndexOf('*') >= 0 || query.IndexOf('$') >= 0)
            throw new SearchException(-207);

          // Wenn nicht wordSearch, dann Wildcard danach setzen:
          if (!wordSearchTotal.Value)
            query = query + @"*";
        }

        return query;
      }


      /// <summary>
      /// Erzeugt eine Kopie dieser Abfage.
      /// </summary>
      /// <returns>Eine Kopie des Abfrageobjekts.</returns>
      public override SearchExpression MakeCopy()
      {
        // The copy gets its own word list and takes over the text and word-search flag.
        return new Var() { words = new List<string>(this.words), text = this.text, wordSearch = this.wordSearch };
      }


      /// <summary>
      /// Ausgabe einer Zeichenkettenrepräsentation.
      /// </summary>
      /// <param name="visible">zeige nur sichtbare bedeutsame Zeichen an</param>
      /// <returns>String repräsentation</returns>
      public override string ToString(bool visible)
      {
        string result = string.Empty;
        if (Keys == null || Keys.Count == 0) return result;

        int cnt = 0;
        // Renders the words as one quoted phrase without their trailing '*', followed by '$' when
        // the match is exact, so prefix and exact searches can be told apart.
        result = "\"";
        foreach (string key in Keys)
        {
          if (!string.IsNullOrEmpty(key))
          {
            if (cnt != 0) result += ' ';
            if (key.EndsWith("*"))
              result += key.Substring(0, key.Length - 1);
            else
              result += key;
            ++cnt;
          }
        }
        result += "\"";
        if (this.WordSearch)
          result += "$";
        return result;
      }


      /// <summary>
      /// Gets a list of query words.
      /// </summary>
      public List<string> Keys
      {
        get { return words; }
      }


      /// <summary>
      /// Gets the (unchanged) query string which builds up this class.
      /// </summary>
      public string Text
      {
        get { return text; }
      }
    }

    private delegate SearchExpression QuotionMarkParserDelegate(char? before, char? after, string input, ref Dictionary<string, SearchExpression> parts, Dictionary<string, string> aliase, out string name, out string replacementText, out int length);
  }
}
