using System;
using System.Text;

namespace IBM.XMS.SIB.JFAP.Test.PingPong
{
    /// <summary>
    /// Generates random messages.
    /// </summary>
    sealed class RandomMessageGenerator
    {
        /// <summary>
        /// Returns a random message.
        /// </summary>
        /// <returns></returns>
        public Message Generate()
        {
            // The upper bound is exclusive, so each entry in genFuncs_ has an equal chance.
            int ret = rand_.Next(0, maxTypes_);
            GenerateMessageFunc fun = genFuncs_[ret];
            return fun.Invoke();
        }

        #region private stuff
        private const int MAX_MSG_SIZE_DEFAULT = 8096;

        private delegate Message GenerateMessageFunc();

        private Random rand_;

        private GenerateMessageFunc[] genFuncs_;
        private int minPriority_;
        private int maxPriority_;
        private int maxTypes_;
        private int maxMsgSize_;
        private int largeMsgMin_;

        void Init(bool largeMessagesOnly)
        {
            // This static array is reassigned by every generator instance, always with the same
            // content.
            NCNameChars = @"ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz.-_0123456789".ToCharArray();

            MaxMessageSize = MAX_MSG_SIZE_DEFAULT;

            if (!largeMessagesOnly)
            {
                genFuncs_ = new GenerateMessageFunc[5];
                genFuncs_[0] = new GenerateMessageFunc(GenIntMsg);
                genFuncs_[1] = new GenerateMessageFunc(GenShortMsg);
                genFuncs_[2] = new GenerateMessageFunc(GenLongMsg);
                genFuncs_[3] = new GenerateMessageFunc(GenTextMsg);
                genFuncs_[4] = new GenerateMessageFunc(GenLargeMsg);
            }
            else
            {
                genFuncs_ = new GenerateMessageFunc[1];
                genFuncs_[0] = new GenerateMessageFunc(GenLargeMsg);
            }
            maxTypes_ = genFuncs_.Length;
        }

        /// <summary>
        /// ctor using randomly generated seed for randmon number generator.
        /// </summary>
        /// <param name="minPriority"></param>
        /// <param name="maxPriority"></param>
        public RandomMessageGenerator(int minPriority, int maxPriority, bool largeMessagesOnly)
        {
            Init(largeMessagesOnly);
            rand_ = new Random();
            minPriority_ = minPriority;
            // This constructor bumps the bound so maxPriority is reachable. The seeded constructor
            // does not, so its maximum is never produced.
            maxPriority_ = maxPriority + 1;
        }

        /// <summary>
        /// ctor using specified seed for random number generator.
        /// </summary>
        /// <param name="seed">seed for random number generated</param>
        /// <param name="minPriority"></param>
        /// <param name="maxPriority"></param>
        public RandomMessageGenerator(int seed, int minPriority, int maxPriority, bool largeMessagesOnly)
        {
            Init(largeMessagesOnly);
            rand_ = new Random(seed);
            minPriority_ = minPriority;
            maxPriority_ = maxPriority;
        }

        ////////// generation funcs

        private Message GenIntMsg()
        {
            return new Message(rand_.Next(), rand_.Next(minPriority_, maxPriority_));
        }

        private Message GenShortMsg()
        {
            return new Message((short)rand_.Next(), rand_.Next(minPriority_, maxPriority_));
        }

        private Message GenLongMsg()
        {
            // Random.Next is non-negative, so only 31 bits of each half vary. The sign bit of the
            // long therefore stays clear.
            ulong x = (ulong)rand_.Next();
            ulong y = (ulong)rand_.Next();

            x <<= 32;
            x |= y;

            return new Message((long)x, rand_.Next(minPriority_, maxPriority_));
        }

        private Message GenTextMsg()
        {
            // This takes up to maxMsgSize_/2 characters, giving up to about maxMsgSize_ bytes of
            // text. With the default that is at most 4047 characters.
            return GenTextMsgUsingLength(rand_.Next(maxMsgSize_ / 2));
        }

        /// <summary>
        /// Generation a special large message. This is more to test that necessary framgenting is
        /// correctly working.
        /// </summary>
        /// <returns></returns>
        private Message GenLargeMsg()
        {
            // The byte size is drawn from the range [max/2, max) and then halved into characters.
            // With the default 8096, that gives 2024..4047 characters.
            return GenTextMsgUsingLength(rand_.Next(largeMsgMin_, maxMsgSize_) / 2);
        }

        /// <summary>
        /// This uses gen text message method to create a message of a specified length by using
        /// the remainder operator.
        /// Each character is 2 bytes, so the length parameter should be half of the desired message
        /// size. 
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        private Message GenTextMsgUsingLength(int length)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                sb.Append(NCNameChars[rand_.Next(NCNameChars.Length)]);
            }

            return new Message(sb.ToString(), rand_.Next(minPriority_, maxPriority_));
        }
        
        public int MaxMessageSize {
            get {
                return maxMsgSize_;
            }
            set {
                // Zero or negative values are ignored, keeping the previous limit and its
                // half-size large-message minimum.
                if (value > 0) {
                    maxMsgSize_    = value;
                    largeMsgMin_    = maxMsgSize_ / 2;
                }
            }
        }

        private static char[] NCNameChars;
        #endregion
    }
}
