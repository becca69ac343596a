using System;
using SystemTools_PSI_AD;

// Does the COM host's part: creates the proxy and calls the job named by the first argument.
// Usage: Example SetPreventAccidentalDeletion|SetCannotChangePassword ADsPath Protect
ISystemToolsPsiAdProxy proxy = new SystemToolsPsiAdProxy();
string error;
// Any other first argument, even a misspelt one, runs SetPreventAccidentalDeletion.
if (args[0] == "SetCannotChangePassword")
{
    proxy.SetCannotChangePassword(args[1], args[2], out error);
}
else
{
    proxy.SetPreventAccidentalDeletion(args[1], args[2], out error);
}
// Empty error means success.
Console.WriteLine(error == "" ? "Succeeded." : error);
