/*
 * A serializable list of GasMenu items that can be filled from an existing sequence or built up by
 * wrapping GasStub values.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cyvira.Devices
{
    [CollectionDataContract()]
    public class GasMenuList : List<GasMenu>
    {
        public GasMenuList()
        {

        }

        public GasMenuList(IEnumerable<GasMenu> existing) : base()
        {
            // AddRange throws ArgumentNullException if existing is null.
            AddRange(existing);
        }

        /// <summary>
        /// Wraps each stub in a new GasMenu, so adding the same stub twice stores two separate
        /// entries.
        /// </summary>
        public void Add(GasStub gasStub)
        {
            base.Add(new GasMenu(gasStub));
        }
    }
}
