/*
 * Carries one all_word row through a batch: ID and English come from the database, and the grabber
 * fills Syllable before writing it back.
 */
namespace DOSApp1
{
    public class Word
    {
        private int id;
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        private string english;
        public string English
        {
            get { return english; }
            set { english = value; }
        }

        private string syllable;
        public string Syllable
        {
            get { return syllable; }
            set { syllable = value; }
        }
    }
}
