// Stand-in for Prime31 FacebookManager: the plugin's login/logout events; there is no Facebook sign-in on this player, so they are never raised.
using System;

namespace Valbezo.GMGMiniClientPlugin
{
    public static class FacebookManager
    {
#pragma warning disable 0067
        public static event Action loginSucceededEvent;

        public static event Action loggedOutEvent;
#pragma warning restore 0067
    }
}
