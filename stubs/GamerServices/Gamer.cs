// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices (Xbox Live): local gamer profiles.
// Nobody is signed in at start; Guide.ShowSignIn or a test signs gamers in and out.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection _signedInGamers = new SignedInGamerCollection();

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return _signedInGamers; }
        }

        public string Gamertag { get; private set; }
    }

    public sealed class SignedInGamer : Gamer
    {
        private SignedInGamer(PlayerIndex playerIndex, string gamertag) : base(gamertag)
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
        }

        /// <summary>Raised with the gamer as sender.</summary>
        public static event EventHandler SignedIn;

        /// <summary>Raised with the gamer as sender, after it has left SignedInGamers.</summary>
        public static event EventHandler SignedOut;

        public PlayerIndex PlayerIndex { get; private set; }

        public GamerPrivileges Privileges { get; private set; }

        public GamerProfile GetProfile()
        {
            return new GamerProfile();
        }

        /// <summary>The gamer signed in on playerIndex, or null.</summary>
        public static SignedInGamer Find(PlayerIndex playerIndex)
        {
            foreach (SignedInGamer gamer in SignedInGamers)
            {
                if (gamer.PlayerIndex == playerIndex)
                    return gamer;
            }
            return null;
        }

        /// <summary>
        /// Signs a local profile in on a free playerIndex and raises SignedIn. Guide.ShowSignIn and tests use it.
        /// </summary>
        public static SignedInGamer SignIn(PlayerIndex playerIndex, string gamertag)
        {
            SignedInGamer gamer = new SignedInGamer(playerIndex, gamertag);
            SignedInGamers.Add(gamer);
            if (SignedIn != null)
                SignedIn(gamer, EventArgs.Empty);
            return gamer;
        }

        /// <summary>
        /// Signs out the gamer on playerIndex, if any, and raises SignedOut.
        /// </summary>
        public static void SignOut(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = Find(playerIndex);
            if (gamer != null && SignedInGamers.Remove(gamer) && SignedOut != null)
                SignedOut(gamer, EventArgs.Empty);
        }
    }

    public sealed class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection() : base(new List<SignedInGamer>())
        {
        }

        internal void Add(SignedInGamer gamer)
        {
            Items.Add(gamer);
        }

        internal bool Remove(SignedInGamer gamer)
        {
            return Items.Remove(gamer);
        }
    }

    public sealed class GamerPrivileges
    {
        /// <summary>Local profiles may buy; the marketplace stand-in still sells nothing.</summary>
        public bool AllowPurchaseContent
        {
            get { return true; }
        }
    }

    public sealed class GamerProfile
    {
        // A 64x64 plain gray PNG, the size of a gamer picture.
        private static readonly byte[] _picture = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAIAAAAlC+aJAAAAS0lEQVR42u3PMQ0AAAwDoEqv9ErYvQQckD4XAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAYHLAB8+AWnmfUycAAAAAElFTkSuQmCC");

        public Stream GetGamerPicture()
        {
            return new MemoryStream(_picture, false);
        }
    }
}
