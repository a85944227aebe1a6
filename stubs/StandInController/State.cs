using System.IO;

namespace StandInController
{
    /// <summary>
    /// The stand-in controller's state, kept as files in one folder so that what the program writes
    /// is what it reads back, and a user or a test can set it.
    /// </summary>
    public class State
    {
        public State(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; private set; }

        public string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }
    }
}
