/*
 * A flag that switches atomically between 0 and 1, so only one caller can register until someone
 * unregisters.
 */
using System.Threading;

namespace Intel.IntelConnect.FenriTro
{
    public class RegisterProtect
    {
        private int _isRegistered = 0;

        public bool TryRegister()
        {
            return Interlocked.CompareExchange(ref _isRegistered, 1, 0) == 0;
        }

        public bool TryUnregister()
        {
            return Interlocked.CompareExchange(ref _isRegistered, 0, 1) == 1;
        }
    }
}
