/*
 * A user control that acts as one page in a linked navigation chain of IPage objects, holding a
 * root, a next and a previous page. AddNext links the next page back to this one and to this
 * page's root. It also relays the next page's Notify through this page's own Notify. The Show
 * methods call ShowPage on the linked page and report only whether that link existed.
 */
using Alririo.CareCenter.ACCInterfaces;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Alririo.CareCenter.ACCEvents;

namespace Alririo.CareCenter.ACCUIElements
{
    public class PageControl : UserControl, IPage
    {
        /// <summary>
        /// A public delegate field rather than an event, so any holder may also assign or invoke it
        /// directly.
        /// </summary>
        public NotifyHandler Notify;

        protected IPage _pRoot;
        protected IPage _pNext;
        protected IPage _pPrevious;

        public PageControl()
        {

        }

        public void AddRoot(IPage root)
        {
            _pRoot = root;
        }

        /// <summary>
        /// Detaches NextNotify from the old next page first, so a replaced page is no longer
        /// relayed. Only PageControl and PageForm pages get a relay.
        /// </summary>
        public void AddNext(IPage next)
        {
            PageControl pNext = _pNext as PageControl;
            if (pNext != null)
            {
                pNext.Notify -= NextNotify;
            }
            else
            {
                PageForm form = _pNext as PageForm;
                if (form != null)
                {
                    form.Notify -= NextNotify;
                }
            }

            _pNext = next;
            next.AddPrevious(this);
            // Hands down this page's own root, so AddRoot must run on this page before AddNext, or
            // the next page gets null.
            next.AddRoot(_pRoot);

            pNext = _pNext as PageControl;
            if (pNext != null)
            {
                pNext.Notify += NextNotify;
            }
            else
            {
                PageForm form = _pNext as PageForm;
                if (form != null)
                {
                    form.Notify += NextNotify;
                }
            }
        }

        public void AddPrevious(IPage previous)
        {
            _pPrevious = previous;
        }

        public virtual bool ShowPage()
        {
            return false;
        }

        public bool ShowNext()
        {
            if (_pNext == null)
            {
                return false;
            }
            // The shown page's result is ignored; true only means a next page existed.
            _pNext.ShowPage();
            return true;
        }

        public virtual bool ShowPrevious()
        {
            if (_pPrevious == null)
            {
                return false;
            }
            _pPrevious.ShowPage();
            return true;
        }

        public bool ShowRoot()
        {
            if (_pRoot == null)
                return false;
            _pRoot.ShowPage();
            return true;
        }

        public virtual object GetUIComponent()
        {
            return this;
        }

        /// <summary>
        /// Forwards the original source unchanged, so listeners see which page in the chain raised
        /// it.
        /// </summary>
        private void NextNotify(object source, NotifyEventArgs e)
        {
            if (Notify == null)
            {
                return;
            }
            Notify(source, e);

        }

        public IPage m_pNext
        {
            get { return this._pNext; }
        }

        public IPage m_pPrevious
        {
            get { return this._pPrevious; }
        }

        public IPage m_pRoot
        {
            get { return this._pRoot; }
        }
    }
}
