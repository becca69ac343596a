/*
 * Declares the COM-visible contract of two setters that take an ADsPath and a Protect string;
 * callers treat an empty error as success.
 */
using System.Runtime.InteropServices;

namespace SystemTools_PSI_AD
{
    [Guid("40446732-D84E-4FCD-A2A3-E00EF8209035")]
    [ComVisible(true)]
    public interface ISystemToolsPsiAdProxy
    {
        void SetPreventAccidentalDeletion(string ADsPath, string Protect, out string error);
        void SetCannotChangePassword(string ADsPath, string Protect, out string error);
    }
}
