/*
 * Sets two Active Directory flags for COM callers by running PowerShell cmdlets: protection from
 * accidental deletion on an object, and the cannot-change-password setting on a user. Each method
 * opens its own runspace, imports the ActiveDirectory module there, and then runs one cmdlet in
 * the same runspace so that the module's cmdlets resolve. Results come back only through the out
 * string: an empty string means no error records and no exception occurred. No state is kept
 * between calls, so the methods can be called in any order.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;

namespace SystemTools_PSI_AD
{
    /// <summary>
    /// The fixed Guid keeps the class identity stable for COM clients, and ClassInterfaceType.None
    /// exposes members only through ISystemToolsPsiAdProxy.
    /// </summary>
    [Guid("29F39D2E-5CC3-43E9-BF51-6F15D5C6A25D")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class SystemToolsPsiAdProxy : ISystemToolsPsiAdProxy
    {
        public void SetPreventAccidentalDeletion(string ADsPath, string Protect, out string error)
        {
            // Error text from the import, the cmdlet and any exception is added in that order with
            // no separator.
            string errormessage = "";
            try
            {
                // A new runspace per call means the module import is repeated on every call.
                using (Runspace runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();

                    using (PowerShell PowerShellInstance = PowerShell.Create())
                    {
                        PowerShellInstance.Runspace = runspace;
                        // The import must run before the second pipeline, because both pipelines
                        // share this runspace and the module loaded here makes Set-ADObject
                        // available.
                        PowerShellInstance.AddCommand("Import-Module").AddArgument("ActiveDirectory");
                        PowerShellInstance.Invoke();

                        // An import error is recorded but does not stop the Set-ADObject attempt,
                        // so its message may be followed by a second one.
                        if (PowerShellInstance.Streams.Error.Count > 0)
                        {
                            foreach (ErrorRecord record in PowerShellInstance.Streams.Error)
                            {
                                errormessage += record.ToString(); // only return the first error message
                                break;
                            }
                        }
                        PowerShellInstance.Dispose();
                    }

                    using (PowerShell PowerShellInstance = PowerShell.Create())
                    {
                        PowerShellInstance.Runspace = runspace;
                        PowerShellInstance.AddCommand(@"Set-ADObject");
                        PowerShellInstance.AddParameter("-Identity", ADsPath);

                        // The comparison is case-sensitive: only "TRUE" enables protection, while
                        // "true", "False" or any other string disables it. A null Protect throws,
                        // and the catch below reports that exception.
                        if (Protect.Equals("TRUE"))
                        {
                            PowerShellInstance.AddParameter("-ProtectedFromAccidentalDeletion", true);
                        }
                        else
                        {
                            PowerShellInstance.AddParameter("-ProtectedFromAccidentalDeletion", false);
                        }
                        // Non-terminating cmdlet failures land in Streams.Error rather than
                        // throwing, which is why the stream is checked afterwards.
                        PowerShellInstance.Invoke();

                        if (PowerShellInstance.Streams.Error.Count > 0)
                        {
                            foreach (ErrorRecord record in PowerShellInstance.Streams.Error)
                            {
                                errormessage += record.ToString(); // only return the first error message
                                break;
                            }
                        }
                        PowerShellInstance.Dispose();
                    }

                    runspace.Close();
                    runspace.Dispose();
                }
            }
            catch (Exception ex)
            {
                // For example, if the import reported an error and a later step threw, error holds
                // the import text followed directly by the exception message.
                errormessage += ex.Message;
            }
            finally
            {
                // Assigning in finally guarantees the out parameter is set on every path,
                // including after a caught exception.
                error = errormessage;
            }
        }
        /// <summary>
        /// Uses the same flow as SetPreventAccidentalDeletion, but runs Set-ADUser, so ADsPath must
        /// identify a user rather than any object.
        /// </summary>
        public void SetCannotChangePassword(string ADsPath, string Protect, out string error)
        {
            string errormessage = "";
            try
            {
                using (Runspace runspace = RunspaceFactory.CreateRunspace())
                {
                    runspace.Open();

                    using (PowerShell PowerShellInstance = PowerShell.Create())
                    {
                        PowerShellInstance.Runspace = runspace;
                        PowerShellInstance.AddCommand("Import-Module").AddArgument("ActiveDirectory");
                        PowerShellInstance.Invoke();

                        if (PowerShellInstance.Streams.Error.Count > 0)
                        {
                            foreach (ErrorRecord record in PowerShellInstance.Streams.Error)
                            {
                                errormessage += record.ToString(); // only return the first error message
                                break;
                            }
                        }
                        PowerShellInstance.Dispose();
                    }

                    using (PowerShell PowerShellInstance = PowerShell.Create())
                    {
                        PowerShellInstance.Runspace = runspace;
                        PowerShellInstance.AddCommand(@"Set-ADUser");
                        PowerShellInstance.AddParameter("-Identity", ADsPath);

                        // The same case-sensitive "TRUE" test applies: any other value clears
                        // CannotChangePassword.
                        if (Protect.Equals("TRUE"))
                        {
                            PowerShellInstance.AddParameter("-CannotChangePassword", true);
                        }
                        else
                        {
                            PowerShellInstance.AddParameter("-CannotChangePassword", false);
                        }
                        PowerShellInstance.Invoke();

                        if (PowerShellInstance.Streams.Error.Count > 0)
                        {
                            foreach (ErrorRecord record in PowerShellInstance.Streams.Error)
                            {
                                errormessage += record.ToString(); // only return the first error message
                                break;
                            }
                        }
                        PowerShellInstance.Dispose();
                    }

                    runspace.Close();
                    runspace.Dispose();
                }
            }
            catch (Exception ex)
            {
                errormessage += ex.Message;
            }
            finally
            {
                // An empty string here is the only signal of success.
                error = errormessage;
            }
        }

    }
}
