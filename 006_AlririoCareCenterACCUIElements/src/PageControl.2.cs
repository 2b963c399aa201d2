/*
 * Base WPF user control for pages kept in a linked chain: each page stores its next and previous
 * page and a shared root, and ShowNext, ShowPrevious and ShowRoot call ShowPage on that linked
 * page. AddNext links a page, sets that page's previous link to this page and hands down this
 * page's root, so AddRoot must come before pages are appended. Notifications raised by the next
 * page are re-raised through this page's Notify, so they bubble back toward the first page.
 */
using System.Windows.Controls;
using Alririo.CareCenter.ACCInterfaces;
using Alririo.CareCenter.ACCEvents;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Page base class.
    /// 1. 實作 IPage，讓使用者只須繼承此 class，不用自行實作 IPage。
    /// 2. 畫面組織成線性結構
    /// 3. 實作 ShowPage，避免 plugin 忘了自行實作。若 plugin 想實作 ShowPage，
    /// 可以在建構子內做，或者把此 class 原有的 ShowPage function 改成其他名字，
    /// 改完後在 ShowPage 呼叫該名字的 function 即可
    /// 4. 多實作 IPage 沒有相關的 function，以供 plugin 發揮
    /// </summary>
    public class PageControl : UserControl, IPage
    {
        /// <summary>
        /// Public delegate field, not an event, and null until someone subscribes, which is why
        /// NextNotify checks it before invoking.
        /// </summary>
        public NotifyHandler Notify = null;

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

        public void AddNext(IPage next)
        {

            // Detach from the page being replaced first so it stops forwarding here; only
            // PageControl and PageForm expose Notify, so other IPage types are linked without
            // forwarding.
            if (_pNext is PageControl)
            {
                (_pNext as PageControl).Notify -= NextNotify;
            }
            else if (_pNext is PageForm)
            {
                (_pNext as PageForm).Notify -= NextNotify;
            }

            _pNext = next;
            // next must be non-null; its root is copied now, so a later AddRoot on this page does
            // not reach pages already appended.
            next.AddPrevious(this);
            next.AddRoot(_pRoot);

            if (_pNext is PageControl)
            {
                (_pNext as PageControl).Notify += NextNotify;
            }
            else if (_pNext is PageForm)
            {
                (_pNext as PageForm).Notify += NextNotify;
            }
        }

        public void AddPrevious(IPage previous)
        {
            _pPrevious = previous;
        }

        public virtual bool ShowPage()
        {
            // Subclasses must override this; calling the base, directly or through another page's
            // Show methods, throws NotSupportedException.
            throw new System.NotSupportedException();
        }

        public bool ShowNext()
        {
            // Returns true whenever a next page exists; the result of ShowPage itself is not used.
            if (_pNext == null)
            {
                return false;
            }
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
            {
                return false;
            }
            _pRoot.ShowPage();
            return true;
        }

        public virtual object GetUIComponent()
        {
            return (object)this;
        }

        /// <summary>
        /// Re-raises the next page's notification with its original source, so a listener on the
        /// first page can tell which page raised it.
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
            get { return _pNext; }
        }

        public IPage m_pPrevious
        {
            get { return _pPrevious; }
        }

        public IPage m_pRoot
        {
            get { return _pRoot; }
        }
    }

}
