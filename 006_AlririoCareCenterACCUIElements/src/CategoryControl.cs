/*
 * A page that holds child pages, makes itself each child's root and previous page, and re-raises
 * each child's Notify with itself as the source. ShowNext(index) makes a child the next page and
 * shows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alririo.CareCenter.ACCEvents;

namespace Alririo.CareCenter.ACCUIElements
{
    public class CategoryControl : PageControl
    {
        private List<PageControl> _lChildren;


        public CategoryControl()
        {
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor instead.
        /// </summary>
        public CategoryControl(List<PageControl> children = null)
        {
            _lChildren = children;
            if (children == null)
            {
                return;
            }

            foreach (PageControl item in children)
            {
                item.AddRoot(this);
                item.AddPrevious(this);
                item.Notify += ChildNotify;
            }

            if (children.Count > 0)
            {
                // The first child becomes the default next page for a plain ShowNext(). AddChild
                // never changes this choice.
                _pNext = children[0];
            }
        }

        public void AddChild(PageControl child)
        {
            if (_lChildren == null)
            {
                _lChildren = new List<PageControl>();
            }

            _lChildren.Add(child);
            child.AddRoot(this);
            child.AddPrevious(this);
            child.Notify += ChildNotify;
        }

        public bool ShowNext(int index)
        {
            if (_lChildren == null || index < 0 || index >= _lChildren.Count)
            {
                return false;
            }
            // ShowNext(1) makes the second child the next page before showing it. An out-of-range
            // index returns false and leaves the next page as it was.
            _pNext = _lChildren[index];
            return ShowNext();
        }

        private void ChildNotify(object source, NotifyEventArgs e)
        {
            if (Notify == null)
            {
                return;
            }
            Notify(this, e);
        }

    }
}
