// Stand-in: the product's Extra holds the update-package verification key and passphrase
// hidden from the reader. This stand-in holds no key and no passphrase, so every package
// fails signature verification in Tcf.Extract and is refused; that check stays in force.
namespace PELBEVAN.TD.Update
{
    internal static class Extra
    {
        /// <summary>Nothing to prepare; must not throw (TdTcf's static constructor calls it).</summary>
        public static void Init()
        {
        }

        /// <summary>Verification key blob: none is held.</summary>
        public static byte[] Get4()
        {
            return new byte[0];
        }

        /// <summary>Passphrase: none is held.</summary>
        public static string Get5()
        {
            return string.Empty;
        }
    }
}
