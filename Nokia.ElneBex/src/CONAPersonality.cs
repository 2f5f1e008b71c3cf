/*
 * Holds a ConAPI personality code together with its name; both properties read and write their
 * backing fields directly, with no checks, so either may stay default or null.
 */
namespace Nokia.ElneBex
{
    public class CONAPersonality
    {
        /// <summary>
        /// ConAPI personality
        /// </summary>
        private CONAPersonalityCode _personalityCode;
        public CONAPersonalityCode Personality
        {
            get { return _personalityCode; }
            set { _personalityCode = value; }
        }

        /// <summary>
        /// ConAPI personality name
        /// </summary>
        private string _personalityName;
        public string Name
        {
            get { return _personalityName; }
            set { _personalityName = value; }
        }

    }
}
