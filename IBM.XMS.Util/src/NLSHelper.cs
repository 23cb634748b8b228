using System;
using System.Text;
using System.Resources;
using System.Globalization;
using System.Reflection;
using System.Collections;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Builds messages from one resource set, adding the text found under the ".explanation" and
    /// ".useraction" keys. Instances keep the last message parts in fields, so one instance should
    /// not be shared by threads that format at the same time.
    /// </summary>
    public class NLSHelper
    {
        private TraceComponent tc;
        // ------------------------------------------------------------------
        public NLSHelper(Type resourceSource)
        {
            resMgr_ = new ResourceManager(resourceSource);
        }

        // ------------------------------------------------------------------
        public NLSHelper(string baseName)
        {
            resMgr_ = NLS.ResourceHelper.GetResourceManager(baseName);
        }

        // ------------------------------------------------------------------
        public NLSHelper(string baseName, ref Assembly messageAssembly)
        {
            resMgr_ = NLS.ResourceHelper.GetResourceManager(baseName, messageAssembly);
        }
        // ------------------------------------------------------------------
        private string GetString(ResourceManager resMgr, string name)
        {
            // Lookup never throws: a missing key or a failing lookup is traced and the key itself
            // comes back as the text.
            Exception resMgrEx = null;
            // A null culture makes the ResourceManager use the current UI culture of the thread.
            CultureInfo cultr = null;
            // Try the given resMgr - i.e. the one for the component that
            // owns the key (name). If no match exists there,
            // then return the name as the message.

            try
            {
                string temp = resMgr.GetString(name, cultr);
                if (temp != null)
                    return temp;
            }
            catch (Exception ex)
            {
                resMgrEx = ex;
            }

            // The trace component is made only when a lookup first fails, so successful lookups
            // cost nothing extra.
            if (tc == null)
            {
                tc = new TraceComponent("NLSHelper", "XmsUtil", null);
            }
            if (resMgrEx != null)
                Tr.Exception(tc, resMgrEx);
            Tr.Event(tc, "Could not produce a message with the key " + name);
            return name;
        }
        public string FormatResString(string name, params Object[] args)
        {
            // Format a String from a resource bundle.
            String retMsg = null;
            // Get the most specific text possible for the message from the 
            // specified resource bundle.
            try
            {
                // GetString never returns null, so a missing key still gives a message made of the
                // key name.
                unformattedMsg = GetString(resMgr_, name);

                // Format the message text together with any text and inserts 
                // from the message's associated explanation and user action keys 
                // and return the formatted string.
                if (unformattedMsg != null)
                {

                    StringBuilder formattedMsg = new StringBuilder();

                    // Handle hashtable substitutions first:
                    // Loop through list of args. If a hashtable is found, make the
                    // substitutions & ignore all other args
                    //
                    // For example in the case of CHPC3004, any parameters passed
                    // are just ignored.
                    if (args != null)
                    {
                        // When any argument is a Hashtable, the other arguments are dropped and
                        // each key and value pair is appended to the raw text with no placeholder
                        // substitution.
                        bool hashTableFound = false;
                        foreach (object obj in args)
                        {
                            if (obj is Hashtable)
                            {
                                hashTableFound = true;

                                formattedMsg.Append(unformattedMsg);

                                foreach (Object key in ((Hashtable)obj).Keys)
                                {
                                    if (null != key)
                                    {
                                        formattedMsg.Append(key.ToString());
                                        // A null value under a non-null key appends nothing
                                        // after the key.
                                        formattedMsg.Append(((Hashtable)obj)[key]);
                                    }
                                }
                            } // if this arg is a hashtable
                        } // indexing through list of args

                        // if no hashtable was found, format the message as usual
                        if (!hashTableFound)
                            formattedMsg.Append(string.Format(unformattedMsg, args));
                    } // args not null
                    else
                        formattedMsg.Append(unformattedMsg);

                    // Get explanation text
                    explanationMsg = GetString(resMgr_, name + ".explanation");
                    // A missing explanation or user action key comes back as the key name, so that
                    // name is appended to the message.
                    useractionMsg = GetString(resMgr_, name + ".useraction");
                    if (explanationMsg != null)
                    {
                        String textTrimmed = explanationMsg.Trim();
                        // Text starting with "CMSG" is itself a key, which is looked up in the
                        // shared CWSIU resource set.
                        if (textTrimmed.StartsWith("CMSG"))
                        {
                            explanationMsg = GetString(localResMgr_, textTrimmed);
                        }
                        formattedMsg.Append(" " + explanationMsg);
                    }
                    // User action
                    if (useractionMsg != null)
                    {
                        String textTrimmed = useractionMsg.Trim();
                        if (textTrimmed.StartsWith("CMSG"))
                        {
                            useractionMsg = GetString(localResMgr_, textTrimmed);
                        }
                        formattedMsg.Append(" " + useractionMsg);
                    }
                    retMsg = formattedMsg.ToString();
                }
            }
            catch (FormatException fmtEx)
            {
                // A placeholder index past the end of args raises FormatException. Each retry pads
                // args with "<unknown>", up to ten arguments. For example, 2 args against "{3}"
                // pass at the second retry. A null args never reaches string.Format, and at ten or
                // more args the exception is rethrown.
                if (null != args && args.Length < 10)
                {
                    ArrayList newArgs = new ArrayList(args);
                    newArgs.Add("<unknown>");
                    retMsg = FormatResString(name, newArgs.ToArray());
                }
                else
                {
                    throw fmtEx;
                }
            }
            return retMsg;
        } // End FormatResString

        public static Exception CreateException(String message, Hashtable inserts)
        {
            // Exceptions made here use the CWSMQ message set. The Hashtable goes in as the only
            // insert, so it takes the substitution path above.
            NLSHelper cwsmqMessages = new NLSHelper("IBM.XMS.NLS.CWSMQMessages");
            return ExceptionHelper.Create(typeof(XMSException), message, new Object[] { inserts }, cwsmqMessages, null);
        }
        // -----------------------------------------------------------------
        private String unformattedMsg = null;
        private String explanationMsg = null;
        private String useractionMsg = null;
        private ResourceManager resMgr_ = null;
        /// <summary>
        /// This is shared by all instances and is loaded when the type is first used. Only the
        /// "CMSG" redirects use it.
        /// </summary>
        private static ResourceManager localResMgr_ = NLS.ResourceHelper.GetResourceManager("IBM.XMS.NLS.CWSIUMessages");
    }
}
