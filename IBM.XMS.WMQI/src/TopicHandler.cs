/*
 * Validates and matches topic strings whose levels are split by a separator. A level made only of
 * the match-one character stands for exactly one level, and a level made only of the match-many
 * character stands for any number of levels, including none. CheckTopicSyntax rejects malformed
 * topics and reports whether a wildcard level is present. ParsePattern turns a pattern into rows
 * of literal strings and MATCHONE markers, split at the match-many level. TopicMatch then consumes
 * a topic with the first row from the left and the second row from the right.
 */
namespace IBM.XMS.WMQI
{
public sealed class TopicHandler {
/// <summary>
/// Sentinel stored in parsed rows for a match-one level; it is tested by reference, so no literal
/// string can equal it.
/// </summary>
public static readonly object MATCHONE = new object();
/// <summary>
/// Returns true when a wildcard level is present and false for a plain topic. Throws
/// ArgumentException for null, a leading separator, an empty level or a second match-many level.
/// For example, "#/a/#" gives first 0 and last 4, so it throws.
/// </summary>
public static bool CheckTopicSyntax(string topic, char separator,
char matchOne, char matchMany) {
bool wildcarded = false;
if (topic == null) {
throw new System.ArgumentException();
}
if (topic[0] == separator) {
throw new System.ArgumentException();
}
if (topic.IndexOf(""+separator+separator) > -1) {
 throw new System.ArgumentException();
}
if (FindFirstMatchOneWildcard(topic,matchOne,separator) > -1) {
 wildcarded = true;
}
 int p = FindFirstMatchManyWildcard(topic, matchMany,separator);
 if (p > -1) {
 // Comparing the first and last match-many positions detects a second one without counting them.
 if ( FindLastMatchManyWildcard(topic, matchMany,separator) > p) {
 throw new System.ArgumentException();
 }
wildcarded = true;
 }
return wildcarded;
}
private static int FindFirstMatchManyWildcard(string topic,
   char matchMany, char separator) {
   return FindFirstMatchManyWildcard(topic, matchMany, separator, 0);
 }

/// <summary>
/// Finds a match-many character only where it forms a whole level: the whole topic, the first
/// level, between two separators, or the last level. For example, "a/#/d" finds "/#/" at 1 and
/// returns 2.
/// </summary>
private static int FindFirstMatchManyWildcard(string topic,
    char matchMany, char separator, int startpos) {
    int p = -1;
    int ll = topic.Length;
    if (topic == null || ll ==0
           || startpos >= ll){
        return -1;
    }
    if (ll == 1) {
        if (topic[0] == matchMany){
            return 0;
        }
         return -1;
    }
    if (topic[startpos] == matchMany && topic[startpos+1] == separator) {
        return 0;
    }
    p = topic.IndexOf(
           ""+separator+matchMany+separator, startpos);
    if (p != -1) {
        return p+1;
    }
    if (topic[ll-2] == separator && topic[ll-1] == matchMany) {
        return ll -1;
    }
    return p;
}
/// <summary>
/// Searches only topic[startpos, endpos) through a substring and maps a hit back to a full-topic
/// index.
/// </summary>
private static int FindFirstMatchOneWildcard(string topic, char matchOne,
                char separator, int startpos, int endpos){
int p = FindFirstMatchOneWildcard(topic.Substring(startpos,endpos-startpos),matchOne,separator);
    if (p == -1) {
        return -1;
    }
    return p + startpos;
}
/// <summary>
/// Applies the same whole-level rule to the match-one character, so "a/+b" gives -1 and "a/+/c"
/// gives 2.
/// </summary>
private static int FindFirstMatchOneWildcard(string topic,
                           char matchOne, char separator) {
    int p = -1;
    int ll = topic.Length;
    if (topic == null || ll ==0){
        return -1;
    }
    if (ll == 1) {
        if (topic[0] == matchOne){
            return 0;
        }
         return -1;
    }
    if (topic[0] == matchOne && topic[1] == separator) {
        return 0;
    }
    p = topic.IndexOf(
           ""+separator+matchOne+separator);
    if (p != -1) {
        return p+1;
    }

    if (topic[ll-2] == separator && topic[ll-1] == matchOne) {
        return ll -1;
    }
    return p;
}
/// <summary>
/// Checks the last level first, then the rightmost "/#/" form, then the first level, so the
/// rightmost match-many level wins.
/// </summary>
private static int FindLastMatchManyWildcard(string topic,
                           char matchMany, char separator) {
    int p = -1;
    int ll = topic.Length;
    if (topic == null || ll ==0){
        return -1;
    }
    if (ll == 1) {
        if (topic[0] == matchMany){
            return 0;
        }
         return -1;
    }

    if (topic[ll-2] == separator && topic[ll-1] == matchMany) {
        return ll -1;
    }
    p = topic.LastIndexOf(
            ""+separator+matchMany+separator);
    if (p != -1) {
        return p+1;
    }
    if (topic[0] == matchMany && topic[1] == separator) {
        return 0;
    }
    return p;
}
/// <summary>
/// Any row count other than one or two gives false. With one row, an empty row (from the pattern
/// "#") matches everything; otherwise nothing may be left over. With two rows, the match-many level
/// absorbs any middle, even an empty one: [["a"],["d"]] matches both "a/d" and "a/b/c/d".
/// </summary>
public static bool TopicMatch(object[][] pattern, string topic, char separator) {
    if (pattern.Length < 1 || pattern.Length >2) {
        return false;
    }
    string residue = TopicMatchForward(pattern[0],topic,separator);
    if (residue == null) {
        return false;
    }
    if (pattern.Length == 1) {
        if (pattern[0].Length == 0) {
            return true;
        }
        return residue.Length == 0;
    }
    return TopicMatchBackward(pattern[1],residue,separator);
}
/// <summary>
/// Returns the unconsumed rest of the topic, or null on a mismatch. A string may span several
/// levels, such as "a/b". For example, ["a", MATCHONE, "c"] applied to "a/b/c/d" leaves "d".
/// </summary>
private static string TopicMatchForward(object[] pattern,
                      string topic, char separator) {
    for (int i=0;i<pattern.Length; i++ ) {
        if (pattern[i] == MATCHONE) {
             if (topic.Length == 0) {
                 return null;
             }
             topic = StripLeft(topic, separator);
             continue;
        }
        string subpattern = (string) pattern[i];
        if (!topic.StartsWith(subpattern)) {
            return null;
        }
        // Requires a separator or the end of the topic after the literal, so the literal "a" does
        // not match "ab".
        if (topic.Length > subpattern.Length
            && topic[subpattern.Length] != separator) {
                return null;
        }
        if (topic.Length > subpattern.Length+1) {
             topic = topic.Substring(subpattern.Length+1);
        } else  {
             topic = "";
        }
    }
   return topic;
}
/// <summary>
/// Mirrors the forward pass from the right, and any leftover is accepted because the match-many
/// level between the two rows takes it.
/// </summary>
private static  bool TopicMatchBackward(object[] pattern,
                           string residue, char separator) {
    for (int i = pattern.Length -1; i >=0; i-- ) {
        if (pattern[i] == MATCHONE) {
             if (residue.Length == 0) {
                 return false;
             }
             residue = StripRight(residue, separator);
             continue;
        }
        string subpattern = (string) pattern[i];
        if (!residue.EndsWith(subpattern)) {
            return false;
        }
        if (residue.Length > subpattern.Length
            && residue[residue.Length-subpattern.Length-1] != separator) {
                return false;
        }
        if (residue.Length > subpattern.Length+1) {

             residue = residue.Substring(0,
                residue.Length-subpattern.Length-1);
        } else  {
             residue = "";
        }
    }
   return true;
}
/// <summary>
/// With no separator the string is a single level, so dropping it leaves "".
/// </summary>
private static  string StripLeft(string topic, char separator) {
    int p = topic.IndexOf(separator);
    if (p == -1) {
        return "";
    }
    return topic.Substring(p+1);
}
private static  string StripRight(string topic, char separator) {
    int p = topic.LastIndexOf(separator);
    if (p == -1) {
        return "";
    }
    return topic.Substring(0,p);
}
/// <summary>
/// Traces: "a/+/c" gives [["a",MATCHONE,"c"]], "a/#/d" gives [["a"],["d"]], "a/#" gives [["a"],[]],
/// and "#" gives [[]].
/// </summary>
public static object[][] ParsePattern(string pattern,
                              char matchOne, char matchMany) {
    int startpos = 0;
    int endpos = pattern.Length;
    System.Collections.ArrayList result = new System.Collections.ArrayList();
    System.Collections.ArrayList row = new System.Collections.ArrayList();
    while (startpos < endpos) {
         int p = FindFirstMatchManyWildcard(pattern,matchMany,'/',startpos);
         if (p == -1) {
             MakeRow(row,pattern,matchOne,startpos,endpos);
             startpos = endpos;
         } else {
             if (p == startpos) {
                 row.Clear();
             } else {
                  // Using p-1 leaves out the separator before the match-many level, and
                  // startpos=p+2 skips that level and the separator after it.
                  MakeRow(row,pattern,matchOne,startpos,p-1);

                  // When match-many ends the pattern, the prefix row is stored here. The cleared
                  // row is then stored as an empty second row, so any tail after the prefix
                  // matches.
                  if (p==endpos-1 || p == endpos-2) {

                      object[] objs = new object[row.Count];
                      for (int i = 0; i < row.Count; i++)
                          objs[i] = row[i];
                      result.Add(objs);

                      row.Clear();
                  }
             }
             startpos= p+2;
         }
            object[] obj = new object[row.Count];
            for (int i = 0; i < row.Count; i++)
                obj[i] = row[i];
            result.Add(obj);
    }

    object[][] rows = new object[result.Count][];
    for( int i = 0; i < result.Count; ++i )
    {
        rows[i] = (object[])result[i];
    }


    return rows;
}
/// <summary>
/// Literal text between wildcards stays one string even across separators, so "a/b/+" gives ["a/b",
/// MATCHONE].
/// </summary>
private static void MakeRow(System.Collections.ArrayList row, string topic,
                   char matchOne, int startpos, int endpos) {
   int p = startpos;
   row.Clear();
   while (p<endpos) {
     int s = FindFirstMatchOneWildcard(topic,matchOne,'/',p,endpos);
     if (s == -1) {
         row.Add(topic.Substring(p,endpos-p));
         p = endpos;
       } else {
          if (s == p) {
              row.Add(MATCHONE);
          } else {
              row.Add(topic.Substring(p,s-1-p));
              row.Add(MATCHONE);
          }
          // Skips the match-one character and the separator that follows it.
          p = s+2;
       }
   }
}
}}
