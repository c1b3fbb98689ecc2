/*
 * Pairs a selection value with the position at which it is shown in a menu. Equality, hashing and
 * the shared SelectionComparer all look only at Selection, so two entries with different display
 * orders count as the same entry. The text form is the selection's Description attribute, or its
 * member name when it has none.
 */
using Cyvira.Devices.Common.Extensions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Cyvira.Devices
{
    [DataContract]
    public class GasMenu
    {
        /// <summary>
        /// One stateless comparer, shared by every caller through SelectionComparer.
        /// </summary>
        private static readonly IEqualityComparer<GasMenu> SelectionComparerInstance = new SelectionEqualityComparer();

        public GasMenu(GasStub gasStub, int displayOrder)
        {
            Selection = gasStub;
            DisplayOrder = displayOrder;
        }

        /// <summary>
        /// DisplayOrder stays zero with this constructor.
        /// </summary>
        public GasMenu(GasStub gasStub)
        {
            Selection = gasStub;
        }

        [DataMember]
        [DisplayName("SELECTION")]
        public GasStub Selection { get; protected set; }

        [DataMember]
        [DisplayName("DISPLAY ORDER")]
        public int DisplayOrder { get; protected set; }

        public override string ToString()
        {
            return string.Format(Selection.GetDescription());
        }

        public static IEqualityComparer<GasMenu> SelectionComparer => SelectionComparerInstance;

        protected bool Equals(GasMenu other)
        {
            // DisplayOrder is ignored, so entries for the same selection at different positions
            // are equal.
            return Selection == other.Selection;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if(obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((GasMenu)obj);
        }

        public override int GetHashCode()
        {
            // The enum's numeric value serves directly as the hash, which fits Equals because
            // Equals also compares only Selection.
            return (int)Selection;
        }

        private sealed class SelectionEqualityComparer : IEqualityComparer<GasMenu>
        {
            public bool Equals(GasMenu x, GasMenu y)
            {
                // Two null arguments are equal through this reference check; a single null fails
                // one of the next two checks.
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null))
                {
                    return false;
                }

                if (ReferenceEquals(y, null))
                {
                    return false;
                }

                // Exact runtime types must match here too, so for every non-null pair this
                // comparer agrees with Equals(object).
                if (x.GetType() != y.GetType())
                {
                    return false;
                }
                return x.Selection == y.Selection;
            }

            public int GetHashCode(GasMenu obj)
            {
                return (int) obj.Selection;
            }
        }

    }
}
