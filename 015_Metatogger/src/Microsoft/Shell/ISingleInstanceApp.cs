/*
 * Lets an application receive a list of command-line arguments signalled from outside.
 */
using System.Collections.Generic;
using System.Security.Permissions;

namespace Microsoft.Shell {
    public interface ISingleInstanceApp
    {
        void SignalExternalCommandLineArgs(IList<string> args);
    }
}
