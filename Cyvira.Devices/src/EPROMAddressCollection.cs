using System.Collections.Concurrent;
using System.Runtime.Serialization;

namespace Cyvira.Devices
{
    /// <summary>
    /// An EPROM address collection is a concurrent dictionary that cannot contain duplicates for values.
    /// The key for any element that is added becomes its respective location in the EPROM.
    /// </summary>
    [CollectionDataContract]
    public class EPROMAddressCollection : ConcurrentDictionary<int, EPROMAddress>
    {
        /// <summary>
        /// Gets the Location within this collection.
        /// </summary>
        /// <param name="address"></param>
        /// <returns>The address if it is contained in this collection; null otherwise.</returns>
        public EPROMAddress this[ int address ]
        {
            // Hides the base indexer's getter with a null result in place of KeyNotFoundException
            // for a missing location.
            get
            {
                EPROMAddress value;
                return TryGetValue( address, out value ) ? value : null;
            }
        }

        /// <summary>
        /// Determines whether this collection contains the specified location.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public bool Contains( int location )
        {
            return ContainsKey( location );
        }

        /// <summary>
        /// Removes the specified location from this collection.
        /// </summary>
        /// <param name="location"></param>
        public void Remove( int location )
        {
            EPROMAddress old;
            // A missing location is ignored rather than reported.
            TryRemove( location, out old );
        }

        /// <summary>
        /// Adds the specified location and value.
        /// </summary>
        /// <param name="location"></param>
        /// <param name="value"></param>
        public void Add( int location, int value )
        {
            // TryAdd keeps the existing entry if the location is already present, so duplicates
            // are silently dropped, not replaced.
            TryAdd( location, new EPROMAddress( location, value ) );
        }

        public void Add(EPROMAddress item)
        {
            // The item's own Location becomes the key, so key and address always agree.
            TryAdd( item.Location, item );
        }
    }
}
