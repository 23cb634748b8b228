/*
 * Maintains a set of subscription conjunctions and matches message values against them. Exact
 * equality tests on the root identifier are kept in per-value cache entries, and everything else
 * is kept in one main match tree. AddTarget and RemoveTarget change state under a lock on the
 * instance and wrap each change in two increments of a generation counter, so the counter is odd
 * while a change is in progress. Search samples the generations and runs without the lock when
 * they are even and current; if a generation was odd or moved meanwhile, it repeats the search
 * under the lock through PessimisticGet. PessimisticGet fills a cache entry with the sub-matchers
 * the main tree reached and, when allowed, a cacheable copy of the results, which later searches
 * for the same root value reuse. Topic strings are checked separately by two
 * character-by-character state machines.
 */
using System;
using System.IO;
using System.Security;

using System.Collections;

using IBM.XMS;
using IBM.XMS.Match;
using IBM.XMS.Util;

using IBM.XMS.Match.Selector;

namespace IBM.XMS.Match.Impl
{
  /// <summary>
  /// This is a simple implementation of MatchSpace/ContentMatcher.
  /// </summary>
  ///
  /// <remarks>
  /// The
  /// match space is built using a cached content-matcher tree
  /// (there is less CPU overhead to search the tree if it is
  /// cached).
  /// </remarks>
  ///
  /// <remarks>
  /// The matching algorithm searches the main match tree using a variant of
  /// a class of algorithms known as "Booincluding Decision Graph Method",
  /// "Generalized Decision Table Techniques", and generically as the "RETE"
  /// algorithm. Normally, this approach is used for systems with dozens, or
  /// hundreds, or thousands of conditions. Internally, the match space can
  /// be represented in several ways.
  ///
  /// In this implementation, the top-level of the match tree is considered
  /// <i>special</i>.  Each testing-value (for the top-level identifier) is
  /// indexed in a hash-table.  The hashtable entry contains a matcher
  /// corresponding to the conjunctions that have an exact test for that
  /// value.  The main match tree is matched against tests that do not match
  /// an exact value at the first level.  So, for example, inequalities,
  /// greater-or-equals, and patterns will match against the main match tree,
  /// but equality tests will match against the correct sub-tree in the
  /// top-level hash-table.
  ///
  /// In addition to results that match the top-level exact-tests, results
  /// that match from the main match tree must also be returned.
  ///
  /// The hashtable is also used as a cache.  When a matching value is
  /// searched, the hashtable is consulted to find a cached result (i.e. a
  /// recent search of the same match-value).  If there is a cached result
  /// and the cached result has no matches from the main match tree, then
  /// the cached result is used without searching the main match tree.
  /// Otherwise the main match tree is searched, and the result is recorded
  /// in the hashtable.
  /// </remarks>
  class MatchSpaceImpl: IMatchSpace
  {
    /// <summary>
    /// Holds the state for one root value: the exact-test matcher for that value, the main-tree
    /// sub-matchers found for it, and any cached result, each tied to the generation it was built
    /// from.
    /// </summary>
    private class CacheEntry
    {
      internal ContentMatcher exactMatcher;
      /// <summary>
      /// Boxed long because C# does not allow volatile on a long field, and replacing the reference
      /// lets each read see a whole value. Even means stable; odd means AddTarget or RemoveTarget
      /// is changing exactMatcher.
      /// </summary>
      internal volatile Object exactGeneration = 0L;
      /// <summary>
      /// Sub-matchers of the main tree reached by a full search for this value; valid only while
      /// matchTreeGeneration equals the space's current generation.
      /// </summary>
      internal ContentMatcher[] otherMatchers;
      /// <summary>
      /// Main-tree generation at the time otherMatchers was recorded; it starts at 0, which equals
      /// the space's initial generation.
      /// </summary>
      internal long matchTreeGeneration;
      /// <summary>
      /// Object from ISearchResults.ProvideCacheable, handed back through AcceptCacheable; cleared
      /// whenever the exact matcher changes or the tree generation is stale.
      /// </summary>
      internal Object cachedResults;
      /// <summary>
      /// Set once a result here depends on more than the root value. It is only ever ORed, so once
      /// true it stays true for the life of the entry.
      /// </summary>
      internal bool noResultCache;
    }

    /// <summary>
    /// Initial capacity for each per-value Hashtable, in the constructor and again in Clear.
    /// </summary>
    private const int MATCH_CACHE_INITIAL_CAPACITY = 10000;



    /// <summary>
    /// Trace component shared by all instances; nls comes from it and formats every topic error
    /// message.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(MatchSpaceImpl), "XmsMatchspace", "IBM.XMS.NLS.CWSIHMessages");
    private static readonly NLSHelper nls = tc.NLSHelper;
    /// <summary>
    /// Boxed long, volatile as an object reference. Each main-tree change makes it odd and then
    /// even again, so readers can detect both in-progress and finished changes. Example: a reader
    /// samples 4, a Put raises it to 5 then 6, and the reader's later check sees 6 and redoes its
    /// search.
    /// </summary>
    private volatile Object matchTreeGeneration = 0L;
    /// <summary>
    /// Keyed by root value; created only when caching is enabled, and replaced as a whole by Clear.
    /// </summary>
    private Hashtable matchCache;
    private ContentMatcher matchTree;
    /// <summary>
    /// Non-null only when the constructor enabled caching; each method tests it to decide whether
    /// the per-value cache is in use.
    /// </summary>
    internal Identifier rootId;
    /// <summary>
    /// Shared by all puts and removes; its EvalCacheSize sizes the evaluation cache before each
    /// search.
    /// </summary>
    internal InternTable subExpr = new InternTable();
    /// <summary>
    /// This and the counters below feed only Statistics.
    /// </summary>
    private int exactPuts;
    private int wildPuts;
    private int resultCacheHitGets;
    private int wildCacheHitGets;
    private int wildCacheMissGets;
    private int exactMatches;
    private int resultsCached;
    private int removals;
    private int cacheCreates;
    private int cacheRemoves;
    private int optimisticGets;
    private int pessimisticGets;
    private int puntsDueToCache;

    /// <summary>
    /// Writes a debug trace the first time the type is used, when debug tracing is on.
    /// </summary>
    static MatchSpaceImpl()
    {
      if (tc.DebugEnabled)
        Tr.Debug(tc, "Source info: @(#) 1.4.1.1 clients/dotnetclient/src/code/Match/Impl/MatchSpaceImpl.cs, netClient, nn200, nn200-L140304");
    }

    /// <summary>
    /// The root matcher type follows the root identifier type: OBJECT and UNTYPED get equality
    /// matching, STRING and TOPIC get string matching, BOOLEAN gets boolean matching, and any other
    /// type gets numeric matching.
    /// </summary>
    public MatchSpaceImpl(Identifier rootId, bool enableCache)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "MatchSpaceImpl", new Object[]{rootId, enableCache});
      switch (rootId.Type)
      {
        case IIdentifier_Fields.OBJECT:
        case IIdentifier_Fields.UNTYPED:
          matchTree = new EqualityMatcher(rootId);
          break;
        case IIdentifier_Fields.STRING:
        case IIdentifier_Fields.TOPIC:
          matchTree = new StringMatcher(rootId);
          break;
        case IIdentifier_Fields.BOOLEAN:
          matchTree = new BooleanMatcher(rootId);
          break;
        default:
          matchTree = new NumericMatcher(rootId);
          break;
      }
      // Turning on caching sets rootId, creates the per-value table and flags the root matcher for
      // caching.
      if (enableCache)
      {
        this.rootId = rootId;
        this.matchCache = new Hashtable(MATCH_CACHE_INITIAL_CAPACITY);
        ((EqualityMatcher) matchTree).Cacheing = true;
      }
      if (tc.EntryEnabled)
        Tr.Exit(tc, "MatchSpaceImpl", this);
    }

    /// <summary>
    /// Sends a conjunction either to the exact matcher of its root value or to the main tree. The
    /// whole change runs under the instance lock, which also keeps it apart from PessimisticGet and
    /// RemoveTarget.
    /// </summary>
    virtual public void AddTarget(IConjunction conjunction, MatchTarget obj)
    {
      lock(this)
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "AddTarget", new Object[]{conjunction, obj});

        // The exact path is used only when caching is on and the conjunction's first test (index
        // 0) is an equality test; that test's value is the cache key.
        if (rootId != null)
        {
          ISimpleTest test = Factory.FindTest(0, conjunction);
          if (test != null && test.Kind == SimpleTestConstants.EQ)
          {
            CacheEntry entry = GetCacheEntry(test.Value, true);

            // The first increment makes the entry's generation odd, so a concurrent Search for
            // this value falls back to the locked path.
            entry.exactGeneration = ((long) entry.exactGeneration + 1);

            ContentMatcher exactMatcher = entry.exactMatcher;
            // The entry's matcher is replaced by whatever the factory returns when given the
            // existing one.
            entry.exactMatcher = exactMatcher = Factory.CreateMatcher(0, conjunction, exactMatcher);

            // Cached results no longer reflect the new target.
            entry.cachedResults = null;
            try
            {
              exactMatcher.Put(conjunction, obj, subExpr);
              // Tests beyond the root equality make the result depend on other fields, so result
              // caching is turned off for this value.
              entry.noResultCache |= exactMatcher.HasTests;
            }
            catch (System.InvalidOperationException e)
            {
              FFDCFilter.ProcessException(e, "IBM.XMS.Match.Impl.MatchSpaceImpl.AddTarget", "XMS_MATCH_11", this);
              if (tc.EntryEnabled)
                Tr.Exit(tc, "AddTarget", entry);

              throw new MatchingException(e);
            }
            finally
            {
              // Runs on both success and failure and returns the generation to even. Because each
              // change adds two increments, a reader's before and after samples always differ
              // across a change.
              entry.exactGeneration = ((long) entry.exactGeneration + 1);
            }

            exactPuts++;
            if (tc.EntryEnabled)
              Tr.Exit(tc, "AddTarget");
            return;
          }
        }

        // A main-tree change bumps the global generation, which invalidates the otherMatchers of
        // every cache entry at its next PessimisticGet. Exact-path changes leave other entries
        // untouched.
        matchTreeGeneration = ((long) matchTreeGeneration + 1);
        try
        {
          try
          {
            matchTree.Put(conjunction, obj, subExpr);
          }
          catch (System.InvalidOperationException e)
          {
            FFDCFilter.ProcessException(e, "IBM.XMS.Match.Impl.MatchSpaceImpl.AddTarget", "XMS_MATCH_12", this);
            if (tc.EntryEnabled)
              Tr.Exit(tc, "AddTarget", e);

            throw new MatchingException(e);
          }
        }
        finally
        {
          matchTreeGeneration = ((long) matchTreeGeneration + 1);
        }

        wildPuts++;
        if (tc.EntryEnabled)
          Tr.Exit(tc, "AddTarget");
      }
    }


    /// <summary>
    /// Checks a subscription topic with a left-to-right state machine over the match-one, stop,
    /// separator and ordinary characters. Returns true when a match-one wildcard or a double
    /// separator appears. An empty string passes and returns false, and a null one is rejected.
    /// Error positions are reported one-based.
    /// </summary>
    virtual public bool CheckTopicSyntax(String topic)
    {
      CheckTopicNotNull(topic);
      char[] chars = topic.ToCharArray();
      bool allowSeparator = true;
      bool disallowStringMatch = false;
      bool atPlingLevel = true;
      bool atSlashLevel = true;
      bool atStarLevel = false;
      bool saSeen = false; // Single-level wildcard seen at least once?
      for (int n = 0; n < chars.Length; n++)
      {
        char cc = chars[n];
        if (cc == MatchSpaceConstants.SUBTOPIC_MATCHONE_CHAR)
        {
          // atPlingLevel is true only at the start and right after a separator, so the match-one
          // character must stand as a whole level.
          if (atPlingLevel)
          {
            // This is actually a SA match.
            saSeen = true;
            disallowStringMatch = atSlashLevel = atStarLevel = atPlingLevel = false;
            allowSeparator = true;
          }
          else
          {
            String nlsError = nls.FormatResString("INVALID_TOPIC_ERROR_CWSIH0001",topic, n + 1);
            throw new InvalidTopicSyntaxException(nlsError);
          }
        }
        else if (cc == MatchSpaceConstants.SUBTOPIC_STOP_CHAR)
        {
          // The stop character needs an ordinary character or a double separator right before it.
          // After it, a separator or an ordinary character may follow, but not a match-one
          // character.
          if (disallowStringMatch)
          {
            disallowStringMatch = atStarLevel = atPlingLevel = false;
            allowSeparator = atSlashLevel = true;
          }
          else
          {
            String nlsError = nls.FormatResString("INVALID_TOPIC_ERROR_CWSIH0002",topic, n + 1);
            throw new InvalidTopicSyntaxException(nlsError);
          }
        }
        else if (cc == MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR)
        {
          if (allowSeparator)
          {
            // A separator directly after another separator (atStarLevel still set) forms a
            // multi-level wildcard. Example with S as the separator: "a S S b" passes and returns
            // true, while "a S S" fails here because the pair comes last.
            if (atStarLevel)
            {
              // This is actually a MSA match.
              if (n == chars.Length - 1)
              {
                String nlsError = nls.FormatResString("INVALID_TOPIC_ERROR_CWSIH0003",topic, n + 1);
                throw new InvalidTopicSyntaxException(nlsError);
              }
              // No third separator may follow the pair, and the stop character becomes legal next.
              allowSeparator = false;
              saSeen = true;
              disallowStringMatch = true;
            }
            else
            {
              // After a single separator, every kind of level element may start again.
              allowSeparator = true;
              atStarLevel = atPlingLevel = atSlashLevel = true;
              disallowStringMatch = false;
            }
          }
          else
          {
            String nlsError = nls.FormatResString("INVALID_TOPIC_ERROR_CWSIH0003",topic, n + 1);
            throw new InvalidTopicSyntaxException(nlsError);
          }
        }
        else if (cc == ':')
        {
          String nlsError = nls.FormatResString("TEMPORARY_CWSIH9999"," ':' characters are not allowed in topics. A ':' was found at character " + (n+1));
          throw new InvalidTopicSyntaxException(nlsError);
        }
        else
        {
          // Ordinary characters are refused after a match-one character, because it clears
          // atSlashLevel until the next separator or stop character.
          if (!atSlashLevel)
          {
            String nlsError = nls.FormatResString("INVALID_TOPIC_ERROR_CWSIH0004",topic, n + 1);
            throw new InvalidTopicSyntaxException(nlsError);
          }

          atPlingLevel = atStarLevel = false;
          allowSeparator = disallowStringMatch = true;
        }
      }

      return saSeen;
    }

    /// <summary>
    /// Raises the topic syntax exception for a null topic, so callers can call ToCharArray
    /// afterwards.
    /// </summary>
    private void CheckTopicNotNull(String topic)
    {
      if (topic == null)
      {
        String nlsError = nls.FormatResString("INVALID_TOPIC_ERROR_CWSIH0005",topic);
        throw new InvalidTopicSyntaxException(nlsError);
      }
    }

    /// <summary>
    /// Checks a published topic, which may hold no wildcards. The match-one character, the colon
    /// and two consecutive separators are rejected, and the stop character is accepted only right
    /// after an ordinary character. Every failure uses the same message key without a position.
    /// </summary>
    virtual public void CheckEventTopicSyntax(String topic)
    {
      CheckTopicNotNull(topic);

      char[] chars = topic.ToCharArray();
      bool allowSeparator = true;
      bool disallowStringMatch = false;
      bool atSlashLevel = true;
      bool atStarLevel = false;
      for (int n = 0; n < chars.Length; n++)
      {
        char cc = chars[n];
        if (cc == MatchSpaceConstants.SUBTOPIC_MATCHONE_CHAR)
        {
          String nlsError = nls.FormatResString("INVALID_TOPIC_ERROR_CWSIH0006",topic);
          throw new InvalidTopicSyntaxException(nlsError);
        }
        else if (cc == MatchSpaceConstants.SUBTOPIC_STOP_CHAR)
        {
          if (disallowStringMatch)
          {
            atStarLevel = disallowStringMatch = false;
            allowSeparator = atSlashLevel = true;
          }
          else
          {
            String nlsError = nls.FormatResString("INVALID_TOPIC_ERROR_CWSIH0006",topic);
            throw new InvalidTopicSyntaxException(nlsError);
          }
        }
        else if (cc == MatchSpaceConstants.SUBTOPIC_SEPARATOR_CHAR)
        {
          if (allowSeparator)
          {
            // allowSeparator is never cleared in this method, so a separator is refused only here,
            // when it directly follows another separator.
            if (atStarLevel)
            {
              String nlsError = nls.FormatResString("INVALID_TOPIC_ERROR_CWSIH0006",topic);
              throw new InvalidTopicSyntaxException(nlsError);
            }

            atSlashLevel = atStarLevel = true;
            disallowStringMatch = false;
          }
        }
        else if (cc == ':')
        {
          String nlsError = nls.FormatResString("INVALID_TOPIC_ERROR_CWSIH0006",topic);
          throw new InvalidTopicSyntaxException(nlsError);
        }
        else
        {
          if (!atSlashLevel)
          {
            String nlsError = nls.FormatResString("INVALID_TOPIC_ERROR_CWSIH0006",topic);
            throw new InvalidTopicSyntaxException(nlsError);
          }

          atStarLevel = false;
          allowSeparator = disallowStringMatch = true;
        }
      }
    }

    /// <summary>
    /// Looks up the entry for a root value. The Hashtable indexer gives null for an absent key, and
    /// a new empty entry is added only when create is true; the callers that create hold the
    /// instance lock.
    /// </summary>
    private CacheEntry GetCacheEntry(Object val, bool create)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetCacheEntry", new Object[]{val, create, matchCache});

      CacheEntry e = (CacheEntry) matchCache[val];

      if (e == null)
      {
        if (create)
        {
          e = new CacheEntry();
          matchCache.Add(val, e);

          cacheCreates++;
        }
      }

      if (tc.EntryEnabled)
        Tr.Exit(tc, "GetCacheEntry", e);

      return e;
    }

    /// <summary>
    /// Retention check for a cache pair. An entry with an exact matcher is kept; any other entry is
    /// counted as removed and reported as discardable.
    /// </summary>
    virtual public bool ShouldRetain(Object key, Object val)
    {
      if (tc.DebugEnabled)
        Tr.Debug(tc, "ShouldRetain", new Object[]{key, val});

      CacheEntry e = (CacheEntry) val;

      if (e.exactMatcher != null)
      {
        return true;
      }

      cacheRemoves++;
      return false;
    }

    /// <summary>
    /// Finds every target that matches the message. With caching on, a value without a cache entry
    /// goes straight to PessimisticGet, which builds one. Otherwise the search runs without the
    /// lock when the generations allow it. Afterwards the samples are compared again, and any
    /// change resets the results and repeats the search under the lock.
    /// </summary>
    virtual public void Search(Object rootValue, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Search", new Object[]{rootValue, msg, cache, result});

      // A null root value means it is read from the message using the root identifier.
      if ((rootValue == null) && (rootId != null))
      {
        rootValue = msg.GetIdentifierValue(rootId, false);
      }


      CacheEntry entry = null;

      if (rootId != null)
      {
        entry = GetCacheEntry(rootValue, false);

        if (entry == null)
        {
          puntsDueToCache++;
          PessimisticGet(rootValue, msg, cache, result);
          if (tc.EntryEnabled)
            Tr.Exit(tc, "Search");
          return;
        }
      }

      // Snapshots taken before the unlocked search and compared after it.
      long matchTreeGeneration = (long) this.matchTreeGeneration;
      long exactGeneration = (entry == null) ? 0 : (long) entry.exactGeneration;

      // An odd generation means a change is in progress; the locked paths wait for the writer to
      // finish.
      if ((matchTreeGeneration & 1) == 1 || (exactGeneration & 1) == 1)
      {
        if (entry == null)
        {
          lock (this)
          {
            matchTree.Get(rootValue, msg, cache, result);
          }
        }
        else
        {
          PessimisticGet(rootValue, msg, cache, result);
        }

        if (tc.EntryEnabled)
          Tr.Exit(tc, "Search");
        return;
      }

      if (entry != null)
      {
        // The entry must be rebuilt when its sub-matchers came from an older tree, or when it may
        // hold a cached result but has none yet.
        if (matchTreeGeneration != entry.matchTreeGeneration ||
           (entry.noResultCache == false && entry.cachedResults == null))
        {
          puntsDueToCache++;
          PessimisticGet(rootValue, msg, cache, result);
          if (tc.EntryEnabled)
            Tr.Exit(tc, "Search");
          return;
        }
      }

      lock (result)
      {
      }

      // An exception is held back until the generations are checked again, so a failure seen
      // during a concurrent change ends in a locked retry rather than an error.
      Exception exception = null;
      try
      {
        // AcceptCacheable may decline the cached object; the matchers are then evaluated as usual.
        if (entry != null && entry.cachedResults != null && result.AcceptCacheable(entry.cachedResults))
        {
          resultCacheHitGets++;
        }
        else
        {
          cache.PrepareCache(subExpr.EvalCacheSize);

          if (entry == null)
          {
            matchTree.Get(rootValue, msg, cache, result);
          }
          else
          {
            if (entry.otherMatchers != null)
            {
              for (int i = 0; i < entry.otherMatchers.Length; i++)
              {
                // Sub-matchers and the exact matcher get a null key because the root value has
                // already selected them.
                entry.otherMatchers[i].Get(null, msg, cache, result);
              }
              wildCacheHitGets++;
            }
            if (entry.exactMatcher != null)
            {
              entry.exactMatcher.Get(null, msg, cache, result);
              exactMatches++;
            }
          }
        }
      }
      catch (System.InvalidOperationException e)
      {
        FFDCFilter.ProcessException(e, "IBM.XMS.Match.Impl.MatchSpaceImpl.Search", "XMS_MATCH_13", this);
        exception = e;
      }
      catch (System.Exception e)
      {
        FFDCFilter.ProcessException(e, "IBM.XMS.Match.Impl.MatchSpaceImpl.Search", "XMS_MATCH_14", this);
        exception = e;
      }

      // Any movement of either generation means the unlocked read may have seen a partly changed
      // matcher, so partial results are discarded.
      if (matchTreeGeneration != (long) this.matchTreeGeneration ||
          (entry != null && exactGeneration != (long) entry.exactGeneration))
      {
        result.Reset();
        if (entry == null)
        {
          lock (this)
          {
            matchTree.Get(rootValue, msg, cache, result);
          }
        }
        else
        {
          PessimisticGet(rootValue, msg, cache, result);
        }

        if (tc.EntryEnabled)
          Tr.Exit(tc, "Search");

        return;
      }
      if (exception != null)
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "Search", exception);
        // Only the exception text is carried into the new error.
        throw new MatchingException(exception.ToString());
      }

      optimisticGets++;

      if (tc.EntryEnabled)
        Tr.Exit(tc, "search");
    }

    /// <summary>
    /// Locked search that also refreshes the cache entry for the key. It drops sub-matchers
    /// recorded under an older tree generation and reuses a cached result if it is accepted.
    /// Otherwise it evaluates the recorded sub-matchers, or the whole tree when there are none,
    /// then the exact matcher. Finally it caches the result when the entry allows it.
    /// </summary>
    private void PessimisticGet(Object key, IMatchSpaceKey msg, IEvalCache cache, ISearchResults result)
    {
      lock(this)
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "PessimisticGet", new Object[]{key, msg, cache, result});

        CacheEntry entry = GetCacheEntry(key, true);

        if (entry.matchTreeGeneration != (long) matchTreeGeneration)
        {
          entry.cachedResults = null;
          entry.otherMatchers = null;
        }

        if (entry.cachedResults != null && result.AcceptCacheable(entry.cachedResults))
        {
          resultCacheHitGets++;
          pessimisticGets++;

          if (tc.EntryEnabled)
            Tr.Exit(tc, "PessimisticGet");
          return;
        }

        cache.PrepareCache(subExpr.EvalCacheSize);

        if (entry.otherMatchers != null)
        {
          for (int i = 0; i < entry.otherMatchers.Length; i++)
          {
            try
            {
              entry.otherMatchers[i].Get(null, msg, cache, result);
            }
            catch (System.InvalidOperationException e)
            {
              FFDCFilter.ProcessException(e, "IBM.XMS.Match.Impl.MatchSpaceImpl.PessimisticGet", "XMS_MATCH_15", this);
              throw new MatchingException(e);
            }
          }

          wildCacheHitGets++;
        }
        else if (matchTree != null)
        {
          // The wrapper collects the sub-matchers the tree reached, so later searches for this key
          // can call only those instead of the whole tree.
          CacheingSearchResults cacheing = new CacheingSearchResults(result);
          try
          {
            matchTree.Get(key, msg, cache, cacheing);
          }
          catch (System.InvalidOperationException e)
          {
            FFDCFilter.ProcessException(e, "IBM.XMS.Match.Impl.MatchSpaceImpl.PessimisticGet", "XMS_MATCH_16", this);
            throw new MatchingException(e);
          }

          entry.otherMatchers = cacheing.Matchers;
          // Stamping the current generation keeps the recorded sub-matchers valid until the next
          // main-tree change.
          entry.matchTreeGeneration = (long) matchTreeGeneration;
          // Content reported by the wrapper means the results depend on more than the key, which
          // turns off result caching for this entry for good.
          entry.noResultCache |= cacheing.hasContent;

          wildCacheMissGets++;
        }

        if (entry.exactMatcher != null)
        {
          try
          {
            entry.exactMatcher.Get(null, msg, cache, result);
          }
          catch (System.InvalidOperationException e)
          {
            FFDCFilter.ProcessException(e, "IBM.XMS.Match.Impl.MatchSpaceImpl.PessimisticGet", "XMS_MATCH_17", this);
            throw new MatchingException(e);
          }

          exactMatches++;
        }

        // ProvideCacheable may return null; then nothing is cached and the next search evaluates
        // again.
        if (!entry.noResultCache)
        {
          entry.cachedResults = result.ProvideCacheable(key);
          if (entry.cachedResults != null)
          {
            resultsCached++;
          }
        }

        pessimisticGets++;

        if (tc.EntryEnabled)
          Tr.Exit(tc, "PessimisticGet");
      }
    }

    /// <summary>
    /// Mirrors AddTarget under the instance lock. An equality test on the root goes to that value's
    /// exact matcher and anything else to the main tree, and each change is wrapped in generation
    /// increments. Removing an exact target whose value has no entry or no exact matcher throws
    /// MatchingException.
    /// </summary>
    virtual public void RemoveTarget(IConjunction conjunction, MatchTarget target)
    {
      lock(this)
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "RemoveTarget", new Object[]{conjunction, target, matchCache});

        ISimpleTest test = Factory.FindTest(0, conjunction);
        if (rootId != null && test != null && test.Kind == SimpleTestConstants.EQ)
        {
          CacheEntry entry = (CacheEntry) matchCache[test.Value];
          if (entry == null || entry.exactMatcher == null)
          {
            if (tc.EntryEnabled)
              Tr.Exit(tc, "RemoveTarget", "MatchingException");
            throw new MatchingException();
          }

          // Odd while Remove runs. The failure path adds one increment and the success path adds
          // one at the end, so both leave the generation even.
          entry.exactGeneration = ((long) entry.exactGeneration + 1);
          try
          {
            entry.exactMatcher = entry.exactMatcher.Remove(conjunction, target, subExpr, 0);
          }
          catch (System.InvalidOperationException e)
          {
            FFDCFilter.ProcessException(e, "IBM.XMS.Match.Impl.MatchSpaceImpl.RemoveTarget", "XMS_MATCH_19", this);
            entry.exactGeneration = ((long) entry.exactGeneration + 1);
            if (tc.EntryEnabled)
              Tr.Exit(tc, "removeTarget", "MatchingException");
            throw new MatchingException(e);
          }

          // When the last exact target is gone and the entry has no current, non-empty
          // sub-matchers, the entry is dropped; a later search rebuilds it.
          if (entry.exactMatcher == null)
          {
            if (entry.otherMatchers == null || entry.matchTreeGeneration != (long) matchTreeGeneration || entry.otherMatchers.Length == 0)
            {
              matchCache.Remove(test.Value);
              cacheRemoves++;
            }
          }

          // The final increment runs even when the entry was just removed, so a reader still
          // holding it sees the change.
          entry.cachedResults = null;
          entry.exactGeneration = ((long) entry.exactGeneration + 1);
        }
        else
        {
          if (matchTree == null)
          {
            if (tc.EntryEnabled)
              Tr.Exit(tc, "RemoveTarget", "matchTree == null");
            throw new MatchingException();
          }

          matchTreeGeneration = ((long) matchTreeGeneration + 1);
          try
          {
            try
            {
              matchTree.Remove(conjunction, target, subExpr, 0);
            }
            catch (System.InvalidOperationException e)
            {
              FFDCFilter.ProcessException(e, "IBM.XMS.Match.Impl.MatchSpaceImpl.RemoveTarget", "XMS_MATCH_18", this);
              if (tc.EntryEnabled)
                Tr.Exit(tc, "RemoveTarget", e);
              throw new MatchingException(e);
            }
          }
          finally
          {
            matchTreeGeneration = ((long) matchTreeGeneration + 1);
          }
        }

        removals++;
        if (tc.EntryEnabled)
          Tr.Exit(tc, "RemoveTarget");
      }
    }

    /// <summary>
    /// Writes one line of counters. True pessimistic gets leave out those caused by a missing or
    /// stale cache entry; for example, 10 pessimistic gets with 3 such punts print 7.
    /// </summary>
    virtual public void Statistics(StreamWriter wtr)
    {
      int trueGets = pessimisticGets - puntsDueToCache;

      wtr.WriteLine("Exact puts: " + exactPuts +
                        ", Wildcard generation: " + matchTreeGeneration +
                        ", Wildcard puts: " + wildPuts +
                        ", Wildcard-Cache-hit gets: " + wildCacheHitGets +
                        ", Wildcard-Cache-miss gets: " + wildCacheMissGets +
                        ", Result-Cache-hit gets: " + resultCacheHitGets +
                        ", Exact matches: " + exactMatches +
                        ", Results cached: " + resultsCached +
                        ", Removals:" + removals +
                        ", Cache entries created:" + cacheCreates +
                        ", Cache entries removed:" + cacheRemoves +
                        ", Optimistic gets:" + optimisticGets +
                        ", True Pessimistic gets:" + trueGets +
                        ", Mutating gets:" + puntsDueToCache);
    }

    /// <summary>
    /// Under the instance lock, drops the main tree, resets the tree generation to 0, and empties
    /// the intern table and the per-value cache. rootId is kept, so caching stays enabled.
    /// </summary>
    virtual public void Clear()
    {
      lock(this)
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "Clear");

        matchTree = null;
        matchTreeGeneration = 0L;
        subExpr.Clear();
        matchCache = new Hashtable(MATCH_CACHE_INITIAL_CAPACITY);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "Clear");
      }
    }
  }

  /// <summary>
  /// Exception whose message is the missing field name after a fixed label.
  /// </summary>
  [Serializable]
  class NoSuchFieldNameException: System.Exception
  {
    public NoSuchFieldNameException(String fieldName)
      : base("NoSuchFieldName: " + fieldName)
    {
    }
  }
}
