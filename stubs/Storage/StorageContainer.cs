// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage.StorageContainer, which MonoGame lacks. The game
// only keeps and disposes one; its files go through the EasyStorage stand-in, which opens no container.
using System;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageContainer : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
