// Stand-in for Chilkat's Global class. The unlock is a licence check and stays in force: this stand-in
// has no licence to give, so it refuses every code.
namespace Chilkat
{
    public class Global
    {
        public int UnlockStatus { get; private set; }

        public bool UnlockBundle(string unlockCode)
        {
            UnlockStatus = 0;
            return false;
        }
    }
}
