/*
 * Issues and checks per-user, limited-use tokens held only in memory. Tokens maps a user name to
 * that user's tokens by key. apply stores a fresh random value with a use count, check consumes
 * one use when the value matches and removes the token on its last use, and clean removes a token
 * at once. The first call for any user, including check and clean, creates an empty token map for
 * that user.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MirPlugin
{
    public class TokenFactory
    {
        public static TokenFactory Instance { get; private set; }

        static TokenFactory()
        {
            Instance = new TokenFactory();
        }

        public ConcurrentDictionary<string, ConcurrentDictionary<string, Token>> Tokens { get; set; } = new ConcurrentDictionary<string, ConcurrentDictionary<string, Token>>();



        /// <summary>
        /// ContainsKey followed by TryAdd can race, but TryAdd keeps the first map and TryGetValue
        /// returns that same map to every caller.
        /// </summary>
        private ConcurrentDictionary<string, Token> GetUserTokens(string userName)
        {
            ConcurrentDictionary<string, Token> tokens = null;
            if (!Tokens.ContainsKey(userName))
            {
                Tokens.TryAdd(userName, new ConcurrentDictionary<string, Token>());
            }
            Tokens.TryGetValue(userName, out tokens);
            return tokens;
        }

        private Token GetUserToken(string userName, string key)
        {
            var tokens = GetUserTokens(userName);
            if (tokens == null) return null;

            if (!tokens.ContainsKey(key))
            {
                return null;
            }
            Token ret = null;
            tokens.TryGetValue(key, out ret);
            return ret;
        }

        private Token GetUserToken(ConcurrentDictionary<string, Token> tokens, string key)
        {
            if (tokens == null) return null;

            if (!tokens.ContainsKey(key))
            {
                return null;
            }
            Token ret = null;
            tokens.TryGetValue(key, out ret);
            return ret;
        }

        /// <summary>
        /// A ticks value of 0 becomes 1, so every token allows at least one check. Calling apply
        /// again for the same key replaces the value and the count, so the earlier value stops
        /// matching.
        /// </summary>
        public string apply(string userName, string key, ushort ticks)
        {
            if (!(ticks > 0))
            {
                ticks = 1;
            }

            var tokens = GetUserTokens(userName);
            if (tokens == null) return string.Empty;
            var cur = GetUserToken(tokens, key);

            // Format "N" gives 32 hex digits without hyphens.
            var value = Guid.NewGuid().ToString("N");
            if (cur == null)
            {
                tokens.TryAdd(key, new Token()
                {
                    key = key,
                    value = value,
                    ticks = ticks
                });
            }
            else
            {
                cur.value = value;
                cur.ticks = ticks;
            }

            return value;
        }


        /// <summary>
        /// Returns (matched, used up). For example, after apply with ticks 2, checking with the
        /// right value gives (true,false) and then (true,true), and the token is removed. Any later
        /// check, or a check with a wrong value, gives (false,false).
        /// </summary>
        public Tuple<bool, bool> check(string userName, string key, string guid)
        {
            var tokens = GetUserTokens(userName);
            if (tokens == null) return new Tuple<bool, bool>(false, false);
            var cur = GetUserToken(tokens, key);
            if (cur == null)
            {
                return new Tuple<bool, bool>(false, false);
            }

            // The token is locked so that two checks at once cannot both take its last use.
            lock (cur)
            {
                if (cur.ticks == 0) return new Tuple<bool, bool>(false, false);
                if (cur.value != guid) return new Tuple<bool, bool>(false, false);

                cur.ticks--;
                if (cur.ticks == 0)
                {
                    Token token = null;
                    tokens.TryRemove(key, out token);
                    return new Tuple<bool, bool>(true, true);
                }
                return new Tuple<bool, bool>(true, false);
            }
        }
        /// <summary>
        /// Returns (true,true) when a token existed for the key and was removed, and (false,false)
        /// otherwise.
        /// </summary>
        public Tuple<bool, bool> clean(string userName, string key)
        {
            var tokens = GetUserTokens(userName);
            if (tokens == null) return new Tuple<bool, bool>(false, false);
            var cur = GetUserToken(tokens, key);
            if (cur == null)
            {
                return new Tuple<bool, bool>(false, false);
            }
            Token token = null;
            tokens.TryRemove(key, out token);
            return new Tuple<bool, bool>(true, true);


        }
    }
}
