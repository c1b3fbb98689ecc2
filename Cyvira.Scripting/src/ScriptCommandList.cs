/*
 * Keeps script commands in time order: when a new row is committed, Sort reorders the list by Time
 * and raises a Reset so bound views redraw.
 */
using Cyvira.Infrastructure;
using System.Linq;
using Cyvira.Infrastructure.Extensions;
using System.ComponentModel;

namespace Cyvira.Scripting
{
    public class ScriptCommandList : BindingList<ScriptCommand>
    {
        public void Sort()
        {
            try
            {
                // OrderBy is a stable sort, so commands with equal times keep their current order.
                var sorted = this.OrderBy(s => s.Time).ToList();
                for (int i = 0; i < this.Count; ++i)
                {
                    this[i] = sorted[i];
                }

                OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
            catch { }
        }

        public override void EndNew(int itemIndex)
        {
            base.EndNew(itemIndex);
            Sort();
        }
    }
}
