// Stand-in for Xbox LIVE sign-in and the Guide (Microsoft.Xna.Framework.GamerServices), which
// these machines don't have: a plain stand-in with only the members the game calls. Guide.ShowSignIn
// signs one LIVE profile in on the first free PlayerIndex. Guide.IsTrialMode is the marketplace's
// purchase check: it answers trial (unpaid) unless a test's own call sets SimulateTrialMode = false.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }
        public object Tag { get; set; }

        public GamerProfile GetProfile() => new GamerProfile();

        public override string ToString() => Gamertag;
    }

    public class GamerPrivileges
    {
        public bool AllowOnlineSessions => true;
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal SignedInGamer(PlayerIndex index)
        {
            PlayerIndex = index;
            Gamertag = "Pilot " + ((int)index + 1);
        }

        public PlayerIndex PlayerIndex { get; }
        public bool IsSignedInToLive => true;
        public bool IsGuest => false;
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();

        internal static void RaiseSignedIn(SignedInGamer gamer) => SignedIn?.Invoke(null, new SignedInEventArgs(gamer));

        /// <summary>The player signs this profile out through the Guide.</summary>
        public void SignOut()
        {
            SignedInGamers.Remove(this);
            SignedOut?.Invoke(null, new SignedOutEventArgs(this));
        }
    }

    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        private readonly SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index] => gamers[(int)index];

        internal SignedInGamer SignInFirstFree()
        {
            int free = Array.IndexOf(gamers, null);
            return free < 0 ? null : gamers[free] = new SignedInGamer((PlayerIndex)free);
        }

        internal void Remove(SignedInGamer gamer) => gamers[(int)gamer.PlayerIndex] = null;

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            foreach (SignedInGamer gamer in gamers)
                if (gamer != null)
                    yield return gamer;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; }
    }

    public class GamerProfile
    {
        // A blank 1x1 PNG: the placeholder gamer picture.
        private static readonly byte[] BlankPicture = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

        public Stream GetGamerPicture() => new MemoryStream(BlankPicture);
    }

    public static class Guide
    {
        /// <summary>The purchase check's answer; only a test's own call may set it to false.</summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode => SimulateTrialMode;

        /// <summary>The stand-in shows no Guide: sign-in completes at once.</summary>
        public static bool IsVisible => false;

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            SignedInGamer gamer = Gamer.SignedInGamers.SignInFirstFree();
            if (gamer != null)
                SignedInGamer.RaiseSignedIn(gamer);
        }
    }
}
