using System;
using System.Diagnostics;
using Tr = IBM.XMS.Util.Tr;
using System.Text.RegularExpressions;

namespace IBM.XMS.Util
{
   /// <summary>
   /// General Utility class containing pattern matching methods
   /// </summary>
   internal class TopicWildcardTranslationImpl : TopicWildcardTranslation
   {
      /// <summary>TRACE component</summary> 
      private static TraceComponent tc = Tr.Register(typeof(TopicWildcardTranslationImpl), "XmsUtil", "IBM.XMS.NLS.CWSIUMessages");

      private static NLSHelper nls_ = new NLSHelper("IBM.XMS.NLS.CWSIUMessages");

      private Regex sibPattern_;

      static TopicWildcardTranslationImpl()
      {
         // This re-registers tc under the base type, replacing the registration made by the field
         // initialiser.
         tc = Tr.Register(typeof(TopicWildcardTranslation), "XmsUtil", "IBM.XMS.NLS.CWSIUMessages");
      }

      /// <summary>
      /// Construct an Instance
      /// </summary>
      public TopicWildcardTranslationImpl()
      {
         // The match is anchored, so IsMatch succeeds only if the whole topic matches.
         sibPattern_ = new Regex("^(//)?([^:./*][^:/*]*|[*])(//?([^:./*][^:/*]*|[*]|[.]))*\\z");
      }

      /// <summary>
      /// Converts SIB topic string to EventBroker topic string
      /// </summary>
      /// <returns>Converted topic string</returns>
      public override string ConvertSIBToEventBroker(string sibTopic)
      {
         if (tc.EntryEnabled)
            Tr.Entry(tc, "ConvertSIBToEventBroker");

         if (tc.DebugEnabled)
            Tr.Debug(tc, "SIB Topic string to convert: " + sibTopic);

         // Whole-topic wildcards are matched exactly before the general rewrites below.
         if ("//*".Equals(sibTopic)) { return "#"; }
         if ("*".Equals(sibTopic)) { return "+"; }
         //convert "<anyStrHome>//.<anyStrEnd>" to "<anyStrHome>/#<anyStrEnd>" (all chars between home and end are optional)
         int startSearch = 0;
         int tIndex = -1;
         while ((tIndex = sibTopic.IndexOf("//.", startSearch)) != -1)
         {
            // "//." becomes "/#"; for example, "a//.b" gives "a/#b".
            sibTopic = sibTopic.Substring(0, tIndex) + "/#" + sibTopic.Substring(tIndex + 3);
            startSearch = tIndex + 1;
         }


         //replace "/*" with "/+"
         startSearch = 0;
         while ((tIndex = sibTopic.IndexOf("/*", startSearch)) != -1)
         {
            sibTopic = sibTopic.Replace('*', '+');
            startSearch = tIndex + 1;
         }


         //replace "/./" with "/"
         startSearch = 0;
         while ((tIndex = sibTopic.IndexOf("/./", startSearch)) != -1)
         {
            // This keeps the first slash, so "a/./b" becomes "a/b". Searching again from tIndex +
            // 1 catches overlapping "/././".
            sibTopic = sibTopic.Substring(0, tIndex + 1) + sibTopic.Substring(tIndex + 3);
            startSearch = tIndex + 1;
         }

         //replace starting "//" with "#/"
         if (sibTopic.StartsWith("//"))
         {
            // A leading "//" becomes "#/"; for example, "//a" gives "#/a".
            sibTopic = "#" + sibTopic.Substring(1);
         }
         //replace "//" with "/#/"
         startSearch = 0;
         while ((tIndex = sibTopic.IndexOf("//", startSearch)) != -1)
         {
            // This inserts "#" between the two slashes; the next search starts after the first
            // slash, so "a//b" becomes "a/#/b" once.
            sibTopic = sibTopic.Substring(0, tIndex + 1) + "#" + sibTopic.Substring(tIndex + 1);
            startSearch = tIndex + 1;
         }

         if (tc.DebugEnabled)
            Tr.Debug(tc, "Returned topic string: " + sibTopic);

         if (tc.EntryEnabled)
            Tr.Exit(tc, "ConvertSIBToEventBroker");

         return sibTopic;
      }




      /// <summary>
      /// Converts EventBroker topic string to SIB topic string
      /// </summary>
      /// <returns>Converted topic string</returns>
      public override string ConvertEventBrokerToSIB(string ebTopic)
      {
         if (tc.EntryEnabled)
            Tr.Entry(tc, "ConvertEventBrokerToSIB");

         if (tc.DebugEnabled)
            Tr.Debug(tc, "EB Topic string to convert: " + ebTopic);

         if ("#".Equals(ebTopic)) { return "//*"; }
         if ("+".Equals(ebTopic)) { return "*"; }

         //replace "/#" with "/./"
         int startSearch = 0;
         int tIndex = -1;
         while ((tIndex = ebTopic.IndexOf("/#", startSearch)) != -1)
         {
            if (tIndex + 2 == ebTopic.Length) //if at the end of string
            {
               // A trailing "/#" becomes "//."; for example, "a/#" gives "a//.". This replaces
               // every '#' in the string, not only the trailing one.
               ebTopic = ebTopic.Replace('#', '/');
               ebTopic = ebTopic.Substring(0, tIndex + 2) + "." + ebTopic.Substring(tIndex + 2);
               startSearch = tIndex + 1;
            }
            else
            {
               // A "/#" inside the topic becomes "//", dropping the character after '#'; for
               // example, "a/#/b" gives "a//b".
               ebTopic = ebTopic.Substring(0, tIndex + 1) + "/" + ebTopic.Substring(tIndex + 3);
               startSearch = tIndex + 1;
            }
         }


         //replace starting "#/" with "//"
         if (ebTopic.StartsWith("#/"))
         {
            // A leading "#/" becomes "//".
            ebTopic = "/" + ebTopic.Substring(1);
         }

         //replace "/+" with "/*"
         startSearch = 0;
         while ((tIndex = ebTopic.IndexOf("/+", startSearch)) != -1)
         {
            // Once any "/+" is present, every '+' is replaced with '*'.
            ebTopic = ebTopic.Replace('+', '*');
            startSearch = tIndex + 1;
         }

         if (tc.DebugEnabled)
            Tr.Debug(tc, "Returned topic string: " + ebTopic);

         if (tc.EntryEnabled)
            Tr.Exit(tc, "ConvertEventBrokerToSIB");

         return ebTopic;
      }



      /// <summary>
      /// Converts MA0C topic string to SIB topic string
      /// </summary>
      /// <returns>Converted topic string</returns>
      public override string ConvertMA0CToSIB(string ma0cTopic)
      {
         if (tc.EntryEnabled)
            Tr.Entry(tc, "ConvertMA0CToXPath");

         if (tc.DebugEnabled)
            Tr.Debug(tc, "MA0C Topic string to convert: " + ma0cTopic);

         //we don't support ? wildcard char
         //so we will throw an exception until they correct it using an Asterix
         if (ma0cTopic.IndexOf("?") != -1)
         {
            throw new System.ArgumentException(nls_.FormatResString("INVALID_WILDCARD_CHAR_CWSIU0011", new Object[] { "?", ma0cTopic }));
         }


         if (ma0cTopic.Equals("*")) { return "//*"; }

         //check any asterix wildcards are in the correct format
         //and are not left on their own
         int startSearch = 0;
         int index = -1;
         while ((index = ma0cTopic.IndexOf("*", startSearch)) != -1)
         {
            // A trailing '*' is left in place and is not checked against its neighbours.
            if (index + 1 != ma0cTopic.Length)
            {
               char prev = '/';

               // When the topic starts with '*', prev stays '/' for every match, not only the
               // first one.
               if (!ma0cTopic.StartsWith("*"))
                  prev = ma0cTopic[index - 1];

               char next = ma0cTopic[index + 1];

               //if the topic doesn't start with an asterix
               //then the topic must be of the form <topic_word>/*/<topic_word>/...
               //if the topic starts with an asterix then
               //it must be of the form */<topic_word>/*/...
               if (prev != '/' || next != '/')
               {
                  throw new System.ArgumentException(nls_.FormatResString("INVALID_ASTERIX_WILDCARD_CWSIU0012", new Object[] { ma0cTopic }));
               }

               //remove the wildcard from the topic text
               //as in the SIB wild cards do not breach topic boundaries
               //i.e. hello/world* will not match hello/world/friend but is
               //interpreted as "hello/world<any chars>" -i.e. no topic boundary
               //so if we didn't remove the asterix from the SIB version of the
               //MA0C wildcard then hello/world/* would match hello/world/<any chars>
               //but -i.e. world is at the same level as world/friend but in MA0C terms
               //world/* we interpret as ALL subordinates .i.e. hello/world/<any chars in the topic including '/' >

               if (ma0cTopic.StartsWith("*"))
               {
                  int bwdSlash = ma0cTopic.IndexOf("*/");
                  ma0cTopic = '/' + ma0cTopic.Substring(bwdSlash + 1);
               }
               else
               {
                  int fwdSlash = ma0cTopic.IndexOf("/*/");
                  ma0cTopic = ma0cTopic.Substring(0, fwdSlash + 1) + ma0cTopic.Substring(fwdSlash + 2, ma0cTopic.Length - (fwdSlash + 2));
               }
            }
            startSearch = index + 1;
         }

         if (tc.DebugEnabled)
            Tr.Debug(tc, "Returned topic string: " + ma0cTopic);

         if (tc.EntryEnabled)
            Tr.Exit(tc, "ConvertMA0CToXPath");

         return ma0cTopic;
      }



      /// <summary>
      /// Checks that the topic matches the specified pattern
      /// </summary>
      /// <returns>Boolean</returns>
      public override bool IsValidSIBTopic(String sibTopic)
      {
         if (tc.EntryEnabled)
            Tr.Entry(tc, "IsValidSIBTopic");

         if (tc.DebugEnabled)
            Tr.Debug(tc, "sibTopic: " + sibTopic);

         bool returnValue = false;

         // A null or empty topic counts as valid.
         if (sibTopic == null || "".Equals(sibTopic))
         {
            returnValue = true;
         }
         else
         {
            returnValue = sibPattern_.IsMatch(sibTopic);
         }

         if (tc.DebugEnabled)
            Tr.Exit(tc, "IsValidSIBTopic returning ", returnValue);

         if (tc.EntryEnabled)
            Tr.Exit(tc, "IsValidSIBTopic");
         return returnValue;
      }
   }
}
