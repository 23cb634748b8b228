/*
 * Holds a single shared translator that converts topic strings between wildcard syntaxes and
 * checks topic validity. Instance builds the concrete implementation on first access and returns
 * it, with entry and exit tracing when enabled.
 */
using System;
using Tr = IBM.XMS.Util.Tr;

namespace IBM.XMS.Util
{
   /// <summary>
   /// General Utility class containing pattern matching methods
   /// </summary>
   public abstract class TopicWildcardTranslation 
   {
      /// <summary>TRACE component</summary> 
      private static TraceComponent tc = Tr.Register(typeof(TopicWildcardTranslation), "XmsUtil", "IBM.XMS.NLS.CWSIUMessages");

      public static TopicWildcardTranslation Instance
      {
         get
         {
            if (tc.EntryEnabled)
               Tr.Entry(tc, "Instance");

            // The implementation is created only on the first read, and later reads return that
            // same object.
            if (twt_ == null)
            {
               twt_ = new TopicWildcardTranslationImpl();
            }

            if (tc.EntryEnabled)
               Tr.Exit(tc, "Instance");

            return twt_;
         }
      }

      private static TopicWildcardTranslation twt_ = null;

      public abstract string ConvertSIBToEventBroker(String sibTopic);

      public abstract string ConvertEventBrokerToSIB(String ebTopic);

      public abstract string ConvertMA0CToSIB(String ma0cTopic);

      /// <summary>
      /// An empty or null topic counts as valid.
      /// </summary>
      public abstract bool IsValidSIBTopic(String sibTopic);
   }
}
