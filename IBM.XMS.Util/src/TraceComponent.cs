using System;
using System.Reflection;
using System.Threading;
using System.Collections;
using System.Diagnostics;

namespace IBM.XMS.Util
{
	/// <summary>
	/// Class : TraceComponent
	/// </summary>
	public class TraceComponent
	{
		// Constants
		const String ENTRY_TRACE = "entryExit";
		const String DEBUG_TRACE = "debug";
		const String AUDIT_TRACE = "audit";
		const String DUMP_TRACE = "dump";
		const String EVENT_TRACE = "event";
		const String WARNING_TRACE = "warning";
		const String ALL_TRACE = "all";
		const String TRACE_ENABLED = "enabled";
		const String TRACE_DISABLED = "disabled";

		// ---------------------------------------------------------
		//                        Logistics
		// ---------------------------------------------------------

		// Instance logistics
		String messageGroup;
		String className;
		String classNameWithPadding;
		String fixedWidthClassName;
		NLSHelper nls;
		int currentTraceModNumber;
		Object syncLock;

		// Static logistics
		static ReaderWriterLock traceTableRWLock_ = new ReaderWriterLock();
		static int traceTableModNumber_ = 0;
		static Hashtable traceTable_ = new Hashtable();
        static String traceSpecCache_ = null;
		static bool traceDisabled = true;

		// As per the spec, we assume that a certain set of instance variables lend themselves
		// to lazy evaluation. However, we will never updates these instance variables after
		// they have been initialized - if a user turns on tracing on a group that contains
		// a trace component that has not yet been created, the instance variables will NOT
		// be re-evaluated. There is one exception, which is that, if the original trace spec
		// is modified, the TraceComponent will be re-evaluated. These instance variables are :

		// traceFlags

		// When ANY changes are made to the user's trace preferences, traceModNumber will be
		// incremented. Since each time additional tracing information is added, the trace flags
		// resulting from that aggregation is cached in the TraceComponent instance, a 
		// traceModNumber is stored in the component instance in order to invalidate each 
		// component's trace flags.

		// ---------------------------------------------------------
		//               Trace specification processing
		// ---------------------------------------------------------
		TraceFlags traceFlags;

		// ---------------------------------------------------------
		//                     Read properties
		// ---------------------------------------------------------

		internal String ClassName
		{
			get { return className; }
		}

		internal String ClassNameWithPadding
		{
			get { return classNameWithPadding; }
		}

		internal String FixedWidthClassName
		{
			get { return fixedWidthClassName; }
		}

		public NLSHelper NLSHelper
		{
			get { return nls; }
			set { nls = value; }
		}

		// ---------------------------------------------------------
		//                       Locate existing trace flags
		// ---------------------------------------------------------

		// This class that stores the trace flags in an array of booleans. It leaves plenty
		// of room for future expansion, and also makes the trace flags merging code 
		// simpler. The trace trace flags can be specified as follows,
		// entryExit  -> flags[TraceType.Entry]
		// debug      -> flags[TraceType.Debug]
		// warning    -> flags[TraceType.Warning]
		// event      -> flags[TraceType.Event]
		// dump       -> flags[TraceType.Dump]
		// audit      -> flags[TraceType.Audit]
		// all        -> all of the above

		// ---------------------------------------------------------
		//                   Verify Trace  Specification
		// ---------------------------------------------------------
		public static void ProcessTraceSpecification(String traceSpec) 
		{
			// The empty key holds the application-wide flags; it is merged last in GetTraceFlags,
			// so it only fills types no more specific entry set.
			Hashtable newTraceTable = new Hashtable();
			newTraceTable[""] = new TraceFlags();

			// Tracing counts as disabled until a flag of this spec parses as enabled, so a spec
			// that enables nothing switches the trace file off again.
			traceDisabled = true;

			// Parse each of the trace settings into a new trace table, keyed by package name
			if (traceSpec != null) 
			{
				try 
				{
					// Entries are separated by ':' and flags within an entry by ','; for example
					// "IBM.XMS.*=debug,entryExit=disabled:XmsCore=all" gives two table entries.
					foreach(String individualTraceSpec in traceSpec.Split(':'))
					{
						String[] flagArray = individualTraceSpec.Split(',');
						String packageName;
						// The first flag must carry the name, so "debug" alone or "=debug" (an '='
						// at index 0) is rejected.
						if ((flagArray.Length > 0) &&
							(flagArray[0].IndexOf('=') > 0)) 
						{
							packageName = flagArray[0].Substring(0, flagArray[0].IndexOf('='));
							flagArray[0] = flagArray[0].Substring(flagArray[0].IndexOf('=')+1);
							// A trailing ".*" or "*" is stripped so "IBM.XMS.*" keys as "IBM.XMS",
							// which matches every class whose dotted prefix walk in GetTraceFlags
							// reaches it.
							if (packageName.EndsWith(".*")) 
							{
								packageName = packageName.Substring(0, packageName.Length-2);
							} 
							else if (packageName.EndsWith("*")) 
							{
								packageName = packageName.Substring(0, packageName.Length-1);
							}
						} 
						else 
						{
							System.Console.Error.WriteLine("Illegal trace specification : "+traceSpec);
							throw new System.ArgumentException(traceSpec);
						}

						TraceFlags newFlags = new TraceFlags();
						for(int j = 0; j < flagArray.Length; j++) 
						{
							String flagSpec = flagArray[j];
							String[] flagParts = flagSpec.Split('=');
							bool enabled = true;
						 
							// A bare flag such as "debug" means enabled; only the exact words
							// "enabled" and "disabled" are accepted after '='.
							if (flagParts.Length == 1) 
							{
								enabled = true;
							} 
							else 
							{
								if ((flagParts.Length != 2) || 
									((flagParts[1] != TRACE_ENABLED) && 
									(flagParts[1] != TRACE_DISABLED))) 
								{
									System.Console.Error.WriteLine("Illegal trace specification : "+traceSpec);
									throw new System.ArgumentException(traceSpec);
								}
								enabled = (flagParts[1] == TRACE_ENABLED);
        }
						
							if (enabled) 
							{
								// This is set as soon as any flag parses as enabled, before the
								// rest of the spec is validated.
								traceDisabled = false;
							}
						
							switch (flagParts[0]) 
							{
								case ENTRY_TRACE :
									newFlags.Set(TraceType.Entry, enabled);
									break;
								case DEBUG_TRACE :
									newFlags.Set(TraceType.Debug, enabled);
									break;
								case EVENT_TRACE :
									newFlags.Set(TraceType.Event, enabled);
									break;
								case DUMP_TRACE :
									newFlags.Set(TraceType.Dump, enabled);
									break;
								case AUDIT_TRACE :
									newFlags.Set(TraceType.Audit, enabled);
									break;
								case WARNING_TRACE :
									newFlags.Set(TraceType.Warning, enabled);
									break;
								case ALL_TRACE :
									newFlags.Set(TraceType.Entry, enabled);
									newFlags.Set(TraceType.Debug, enabled);
									newFlags.Set(TraceType.Event, enabled);
									newFlags.Set(TraceType.Dump,  enabled);
									newFlags.Set(TraceType.Audit, enabled);
									newFlags.Set(TraceType.Warning, enabled);
									break;
								default :
									System.Console.Error.WriteLine("Illegal trace specification : "+traceSpec);
									throw new System.ArgumentException(traceSpec);
							}
						}
						// When the same name appears twice, the flags from the later entry win and
						// the earlier entry only fills types the later one left unset.
						newFlags = newFlags.MergeFlags((TraceFlags) newTraceTable[packageName]);

						newTraceTable[packageName] = newFlags;
					}
				} 
				catch (Exception)
				{
					// A malformed spec is reported but not rethrown; the table built so far,
					// holding only entries parsed before the bad one, is still published below.
					System.Console.Error.WriteLine("Illegal trace specification : "+traceSpec);
				}
			}

			// Update the trace table only if the spec has changed. Otherwise, leave it alone.
			if (((traceSpec == null) && (traceSpecCache_ != null)) ||
				((traceSpec != null) && (!traceSpec.Equals(traceSpecCache_)))) 
			{
				traceTableRWLock_.AcquireWriterLock(-1);
				try 
				{
					traceTable_ = newTraceTable;
					// Bumping the mod number is what makes every component's cached flags stale;
					// the *Enabled getters compare against it.
					traceTableModNumber_++;
					traceSpecCache_ = traceSpec;
					Thread.MemoryBarrier();
				} 
				finally 
				{
					traceTableRWLock_.ReleaseWriterLock();
				}
			}
		}

		/// <summary>
		/// Builds the effective flags with the most specific source first: the class name and each
		/// dotted prefix, then the message group entry, then TraceSwitch settings for class and
		/// group, then the application-wide entry. Because merging only fills unset types, earlier
		/// sources win.
		/// </summary>
		private TraceFlags GetTraceFlags(out int currentTraceModNumber) 
		{
			TraceFlags decoratedFlags = new TraceFlags();
			traceTableRWLock_.AcquireReaderLock(-1);
			try 
			{
				// The mod number is read under the same reader lock as the table, so the returned
				// flags and number always describe one table.
				currentTraceModNumber = traceTableModNumber_;

				String packageStr = className;
				while (packageStr != null) 
				{
					if (traceTable_.Contains(packageStr)) 
					{
						decoratedFlags = decoratedFlags.MergeFlags((TraceFlags) traceTable_[packageStr]);
					}
					int lastDotPosition = packageStr.LastIndexOf('.');
					if (lastDotPosition < 0) 
					{
						break;
					}
					packageStr = packageStr.Substring(0, lastDotPosition);
				}

				// Merge in any .Net Spec as per this class
				if (traceTable_.Contains(messageGroup)) 
				{
					decoratedFlags = decoratedFlags.MergeFlags((TraceFlags) traceTable_[messageGroup]);
				}

				// Merge in any .Net Spec based on this class
				TraceSwitch traceSwitch = new TraceSwitch(className, "Trace setting for class "+className);
				decoratedFlags = decoratedFlags.MergeFlags(traceSwitch);

				// Merge in any .Net Spec as per this message group
				traceSwitch = new TraceSwitch(messageGroup, "Trace setting for group "+messageGroup);
				decoratedFlags = decoratedFlags.MergeFlags(traceSwitch);

				// Merge in any .Net Spec as per this application
				decoratedFlags = decoratedFlags.MergeFlags((TraceFlags) traceTable_[""]);
			} 
			finally 
			{
				traceTableRWLock_.ReleaseReaderLock();
			}
			return decoratedFlags;
		}

		// A package private construct to allow Clients with no messageAssembly to call
		// the TraceComponent Constructor
		internal TraceComponent(String className, String messageGroup,
			String messageBundle) 
		{
			this.className = className;
			this.messageGroup = messageGroup;

			// Pads short names to 40 characters; longer names are kept whole here, whereas
			// FixedWidthClassName is cut to exactly 40.
			classNameWithPadding = className + (className.Length < 40 ? new String(' ', 40 - className.Length) : String.Empty);
			fixedWidthClassName = className.PadRight(40).Substring(0,40);

			if (messageBundle != null) 
			{
				nls = new NLSHelper(messageBundle);
			}
		 
			// Locate existing trace flags applicable to this TraceComponent
			traceFlags = GetTraceFlags(out currentTraceModNumber);

			syncLock = new Object();
		}
		
		internal TraceComponent(String className, String messageGroup,
			String messageBundle, ref Assembly messageAssembly) 
		{
			this.className = className;
			this.messageGroup = messageGroup;

			classNameWithPadding = className + (className.Length < 40 ? new String(' ', 40 - className.Length) : String.Empty);
			fixedWidthClassName = className.PadRight(40).Substring(0,40);

			if (messageBundle != null) 
			{
				nls = new NLSHelper(messageBundle, ref messageAssembly);
			}
		 
			// Locate existing trace flags applicable to this TraceComponent
			traceFlags = GetTraceFlags(out currentTraceModNumber);

			syncLock = new Object();
		}

		// ---------------------------------------------------------
		//                      Instance functions
		// ---------------------------------------------------------

		public bool DebugEnabled 
		{
			get 
			{
				// If the tracemod number that we stored with the TraceComponent does not
				// match the global mod number, we have to see if we now have any additional 
				// trace flags our ancestors may now have. Therefore, we need to aggregate them
				if (currentTraceModNumber != traceTableModNumber_) 
				{
					lock(syncLock) 
					{
						if (currentTraceModNumber != traceTableModNumber_) 
						{
							traceFlags = GetTraceFlags(out currentTraceModNumber);
						}
					}
				}

				// If any of the trace bits are enabled, we should time all of these to see if
				// the tracing is appropriate for the current TraceComponent
				return traceFlags.enabled[(int)TraceType.Debug];
			}
		}

		// DumpEnabled
		public bool DumpEnabled 
		{
			get 
			{
				// If the tracemod number that we stored with the TraceComponent does not
				// match the global mod number, we have to see if we now have any additional 
				// trace flags our ancestors may now have. Therefore, we need to aggregate them
				if (currentTraceModNumber != traceTableModNumber_) 
				{
					lock(syncLock) 
					{
						if (currentTraceModNumber != traceTableModNumber_) 
						{
							traceFlags = GetTraceFlags(out currentTraceModNumber);
						}
					}
				}

				// If any of the trace bits are enabled, we should time all of these to see if
				// the tracing is appropriate for the current TraceComponent
				return traceFlags.enabled[(int)TraceType.Dump];
			}
		}

		// EntryEnabled
		public bool EntryEnabled 
		{
			get 
			{
				// If the tracemod number that we stored with the TraceComponent does not
				// match the global mod number, we have to see if we now have any additional 
				// trace flags our ancestors may now have. Therefore, we need to aggregate them
				if (currentTraceModNumber != traceTableModNumber_) 
				{
					lock(syncLock) 
					{
						if (currentTraceModNumber != traceTableModNumber_) 
						{
							traceFlags = GetTraceFlags(out currentTraceModNumber);
						}
					}
				}

				// If any of the trace bits are enabled, we should time all of these to see if
				// the tracing is appropriate for the current TraceComponent
				return traceFlags.enabled[(int)TraceType.Entry];
			}
		}

		// EventEnabled
		public bool EventEnabled 
		{
			get 
			{
				// If the tracemod number that we stored with the TraceComponent does not
				// match the global mod number, we have to see if we now have any additional 
				// trace flags our ancestors may now have. Therefore, we need to aggregate them
				if (currentTraceModNumber != traceTableModNumber_) 
				{
					lock(syncLock) 
					{
						if (currentTraceModNumber != traceTableModNumber_) 
						{
							traceFlags = GetTraceFlags(out currentTraceModNumber);
						}
					}
				}

				// If any of the trace bits are enabled, we should time all of these to see if
				// the tracing is appropriate for the current TraceComponent
				return traceFlags.enabled[(int)TraceType.Event];
			}
		}

		// AuditEnabled
		public bool AuditEnabled 
		{
			get 
			{
				// If the tracemod number that we stored with the TraceComponent does not
				// match the global mod number, we have to see if we now have any additional 
				// trace flags our ancestors may now have. Therefore, we need to aggregate them
				if (currentTraceModNumber != traceTableModNumber_) 
				{
					lock(syncLock) 
					{
						if (currentTraceModNumber != traceTableModNumber_) 
						{
							traceFlags = GetTraceFlags(out currentTraceModNumber);
						}
					}
				}

				// If any of the trace bits are enabled, we should time all of these to see if
				// the tracing is appropriate for the current TraceComponent
				return traceFlags.enabled[(int)TraceType.Audit];
			}
		}

        public bool WarningEnabled
        {
			get 
			{
				// If the tracemod number that we stored with the TraceComponent does not
				// match the global mod number, we have to see if we now have any additional 
				// trace flags our ancestors may now have. Therefore, we need to aggregate them
				if (currentTraceModNumber != traceTableModNumber_) 
				{
					lock(syncLock) 
					{
						if (currentTraceModNumber != traceTableModNumber_) 
						{
							traceFlags = GetTraceFlags(out currentTraceModNumber);
						}
					}
				}

				// If any of the trace bits are enabled, we should time all of these to see if
				// the tracing is appropriate for the current TraceComponent
				return traceFlags.enabled[(int)TraceType.Warning];
			}
        }

        internal static bool TraceDisabled
        {
            get { return traceDisabled; }
        }

    //  ----------------------------------------------------
    //                  TraceFlags Classes
    //  ----------------------------------------------------

		// TraceFlags
		private class TraceFlags 
		{
			internal bool[] enabled;
			private bool[] isSet;

			// Empty constructor
			internal TraceFlags() 
			{
				// Seven slots so a TraceType value can index directly; slot 0 is never used.
				enabled = new bool[7];
				isSet = new bool[7];
			}

			// Returns the value of enabled[traceType]
			internal bool Enabled(TraceType traceType) 
			{
				return enabled[(int)traceType];
			}

			// Sets the value for enabled[TraceType] and marks it as being set.
			internal void Set(TraceType traceType, Boolean flag) 
			{
				enabled[(int)traceType] = flag;
				isSet[(int)traceType] = true;
			}

			// Merges two flags together and returns a new flag resulting from the merged result
			internal TraceFlags MergeFlags(TraceFlags newFlags) 
			{
				// Merging with null returns this same instance rather than a copy.
				TraceFlags mergedFlags = this;
				if (newFlags == null) 
				{
					return mergedFlags;
				}
				mergedFlags = new TraceFlags();
				
				// Optimize, initialize merged flags up to maxType to this
				for(int i = 0; i <= 6; i++) 
				{
					mergedFlags.enabled[i] = enabled[i];
					mergedFlags.isSet[i] = isSet[i];
				}
		 
				// Fill up only those elements of the array that are not set in the current flags
				// and that are set in the new flags 
				for(int i = 1; i <= 6; i++) 
				{
					if ((newFlags.isSet[i]) && (!mergedFlags.isSet[i])) 
					{
						mergedFlags.Set((TraceType)i, newFlags.enabled[i]);
					}
				}
				return mergedFlags;
			}

			// Merges a TraceSwitch with the current object and returns a new TraceFlags
			// Do not create a wrapper around this object because we want to speed
			// up the code as much as possible
			internal TraceFlags MergeFlags(TraceSwitch traceSwitch) 
			{
				TraceFlags mergedFlags = this;
				// An Off switch contributes nothing; otherwise the levels are cumulative, so
				// Verbose also sets Info and Warning mappings.
				if (traceSwitch.Level != System.Diagnostics.TraceLevel.Off) 
				{
					TraceFlags newFlags = new TraceFlags();
					
					// Map TraceInfo to Audit and Event
					if (traceSwitch.TraceInfo) 
					{
						newFlags.Set(TraceType.Audit, traceSwitch.TraceInfo);
						newFlags.Set(TraceType.Event, traceSwitch.TraceInfo);
					}
					
					// Map TraceVerbose to Debug, Entry and Event
					if (traceSwitch.TraceVerbose) 
					{
						newFlags.Set(TraceType.Debug, traceSwitch.TraceVerbose);
						newFlags.Set(TraceType.Entry, traceSwitch.TraceVerbose);
						newFlags.Set(TraceType.Event, traceSwitch.TraceVerbose);
					}
					
					// Map TraceWarning to Warning
					if (traceSwitch.TraceWarning) 
					{
						newFlags.Set(TraceType.Warning, traceSwitch.TraceWarning);
					}
					// The switch-derived flags only fill types not already set on this instance.
					mergedFlags = MergeFlags(newFlags);
				}
				return mergedFlags;
			}
		} // End of TraceFlags class

		// Array entry numbers for the TraceType flags array
		private enum TraceType { 
			// Debug is entry 1 in the trace flags array.
			Debug = 1,
			// Entry is entry 2 in the trace flags array.
			Entry   = 2,
			// Warning is entry 3 in the trace flags array.
			Warning = 3,
			// Dump is entry 4 in the trace flags array.
			Dump    = 4,
			// Audit is entry 5 in the trace flags array.
			Audit   = 5,
			// Event is entry 6 in the trace flags array.
			Event   = 6,
			// MaxType is used with the trace flags array to indicate the greatest entry
			// in the array.
			MaxType = 6
		}

	} // End of TraceComponent class
} // End of namespace
