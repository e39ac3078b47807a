/*
 * Draws an IMGUI debug menu: a full-width toggle bar opens a list of registered debugger services,
 * and each service's toggle opens a draggable window that calls its DrawGUI. DebugService keeps
 * every registered service with an enabled flag. Each draw rebuilds the list of open services, and
 * Update then ticks them with unscaled delta time. DebuggerServiceBase registers itself when bound
 * to the DebugService and deregisters on unbind. The menu closes from its bar button or, while
 * open, with Escape.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Services;
using UnityEngine;

namespace Carbon.Core.Unity
{
    public sealed class DebugService  :
        IIMGUIObject,
        IUpdate,
        IUse<IIMGUIService>
    {
        private const string kMenuOpenText = "Debug Menu ◄";   // Unicode BLACK LEFT-POINTING POINTER
        private const string kMenuClosedText = "Debug Menu ►"; // Unicode BLACK RIGHT-POINTING POINTER
        /// <summary>
        /// Initial capacity for the service collections and the pooled sort list.
        /// </summary>
        private const int kExpectedNumberOfDebugServices = 10;

        /// <summary>
        /// Pairs a service with whether its window is shown; new entries start hidden.
        /// </summary>
        private class DebugServiceWindow
        {
            public readonly IDebuggerService Service;
            public bool Enabled;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public DebugServiceWindow(IDebuggerService service)
            {
                Service = service;
            }
        }

        private Collection<DebugServiceWindow> mRegisteredDebugServices = new Collection<DebugServiceWindow>(kExpectedNumberOfDebugServices);
        /// <summary>
        /// Services whose windows were drawn in the last DrawIMGUI; rebuilt there and ticked by
        /// Update.
        /// </summary>
        private Collection<IDebuggerService> mOpenDebugServices = new Collection<IDebuggerService>(kExpectedNumberOfDebugServices);

        private bool mMenuOpen;
        /// <summary>
        /// The bar toggle's state. It differs from mMenuOpen only during the draw in which the user
        /// clicks it.
        /// </summary>
        private bool mButtonEnabled;

        private static IComparer<DebugServiceWindow> DebugServiceWindowByAlphabetical;

        public bool IsOpen
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mMenuOpen; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetIDebuggerService<T>() where T : class
        {
            return this.FirstCached<DebugService, IDebuggerService, T>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<T> GetAllIDebuggerServices<T>() where T : class
        {
            // Lazy: yields, in registration order, each service that casts to T.
            foreach (var debugService in mRegisteredDebugServices)
            {
                var castedService = debugService.Service as T;
                if ( castedService != null ) yield return castedService;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterDebugService(IDebuggerService service)
        {
            // The window starts hidden; Bind then ties the service to this DebugService.
            mRegisteredDebugServices.Add(new DebugServiceWindow(service) { Enabled = false });
            this.Bind(service, this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeregisterDebugService(IDebuggerService service)
        {
            // Stops at the first match, since removing from the collection ends its enumeration.
            foreach (var debugService in mRegisteredDebugServices)
            {
                if ( debugService.Service == service )
                {
                    mRegisteredDebugServices.Remove(debugService);
                    this.Unbind(service, this);
                    break;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
            // Nothing updates while the menu is closed, even services whose windows were left
            // enabled.
            if ( mMenuOpen == false ) return;

            if ( UnityEngine.Input.GetKeyDown(KeyCode.Escape) )
            {
                // Escape can only close the menu, since this path runs only while the menu is
                // open.
                ToggleMenu();
                return;
            }

            foreach ( var debugService in this.mOpenDebugServices )
            {
                // Ticks the services that were open as of the last draw.
                debugService.DoUpdate(UnityEngine.Time.unscaledDeltaTime);
            }
        }

        public int OffsetFromTop { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.mOffsetFromTop; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.mOffsetFromTop = value; } }
        private int mOffsetFromTop;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawIMGUI()
        {
            // The whole draw runs between Lock and Unlock on this service.
            this.Lock(this);
            const float kMargins = 5f;
            const float kMenuHeight = 25.0f;
            float menuWidth = UnityEngine.Screen.width;

            const int kDebugMenuStyle = 15;

            GUI.skin.label.fontSize = kDebugMenuStyle;
            GUI.skin.button.fontSize = kDebugMenuStyle;
            GUI.skin.textField.fontSize = kDebugMenuStyle;
            GUI.skin.window.fontSize = kDebugMenuStyle;

            // Setup menu button rect
            float totalHeight = kMenuHeight;

            // The bar spans the full screen width at OffsetFromTop.
            var mainButtonRect = new Rect(0.0f, ( float ) OffsetFromTop, menuWidth, kMenuHeight);
            if ( mMenuOpen )
            {
                // constructing the black menu bkg area is a little clunky...
                // 1) screen width (stretched to full screen)
                // 2) align beneath/center to the same position as the text button
                var menuBkgRect = new Rect(
                    (UnityEngine.Screen.width - totalHeight) * 0.5f,
                    OffsetFromTop + mainButtonRect.yMax,
                    totalHeight - kMargins,
                    totalHeight - kMargins);
                // Example: at 1920 pixels wide and offset 0, the square is 20 by 20 at x 947.5, y
                // 25, since totalHeight is still 25 here.
                GUI.DrawTexture(menuBkgRect, Texture2D.whiteTexture);
            }

            // Drawing the main (image or text) button
            mButtonEnabled = GUI.Toggle(mainButtonRect, mButtonEnabled, mMenuOpen ? kMenuOpenText : kMenuClosedText);
            // A scratch list from the pool, freed below, so sorting does not reorder the
            // registered collection.
            var idebugServices = ObjectPool.GetPooledList<DebugServiceWindow>(kExpectedNumberOfDebugServices);
            if ( mMenuOpen )
            {
                mRegisteredDebugServices.CopyTo(idebugServices);
                idebugServices.Sort(DebugServiceWindowByAlphabetical);
                foreach ( var coreService in idebugServices )
                {
                    // Rows stack downward by kMenuHeight: with offset 0, the first sits at y 30
                    // and the next at 55.
                    Rect buttonDrawRect = new Rect(0.0f, ( totalHeight + kMargins + OffsetFromTop ), menuWidth, kMenuHeight);
                    // The toggle result is written back through the service's index in the
                    // unsorted collection.
                    var serviceIndex = this.mRegisteredDebugServices.IndexOf(coreService);
                    mRegisteredDebugServices[serviceIndex].Enabled = GUI.Toggle(buttonDrawRect, coreService.Enabled, coreService.Service.Name);
                    totalHeight += kMenuHeight;
                }
            }

            // A click on the bar makes the toggle disagree with the menu state, and ToggleMenu
            // brings the two back in line.
            if ( mButtonEnabled != mMenuOpen )
            {
                ToggleMenu();
            }
            ObjectPool.FreePooledList(idebugServices);

            // Rebuilt on each draw from the enabled flags, so a window closed in this draw stops
            // updating from the next Update.
            mOpenDebugServices.Clear();
            if ( mMenuOpen )
            {
                foreach ( var debugService in this.mRegisteredDebugServices )
                {
                    if ( debugService.Enabled )
                    {
                        mOpenDebugServices.Add(debugService.Service);
                        var windowName = $"{debugService.Service.Name}##{debugService.Service.GetType().Name}";
                        // The window ID is the hash of the service's type name, so two services of
                        // one type share an ID. The rect leaves 100-pixel side margins and
                        // 10-pixel top and bottom margins.
                        GUI.Window(debugService.Service.GetType().Name.GetHashCode(), new Rect(100f, 10f, UnityEngine.Screen.width - 200f, UnityEngine.Screen.height - 20f), (int id) =>
                        {
                            if ( GUILayout.Button("Close", GUILayout.Width(100)) )
                            {
                                // Only clears the flag; the window disappears on the next draw.
                                debugService.Enabled = false;
                            }

                            debugService.Service.DrawGUI();

                            // clicking anywhere on the debug window that no control took will move
                            // it; called last, as DragWindow takes the clicks in its rect
                            GUI.DragWindow(new Rect(0, 0, 100000, 2000));

                        }, windowName);
                    }
                }
            }
            this.Unlock(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ToggleMenu()
        {
            // Flips the menu and keeps the toggle in step; the cursor is shown only while the menu
            // is open.
            mButtonEnabled = !mMenuOpen;
            this.mMenuOpen = mButtonEnabled;
            UnityEngine.Cursor.visible = mButtonEnabled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IIMGUIService>.Bind(IIMGUIService service)
        {
            // Registers this object with the IMGUI service it is bound to; Unbind deregisters it.
            service.Register(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IIMGUIService>.Unbind(IIMGUIService service)
        {
            service.Deregister(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int CompareByDebugServiceWindowName(DebugServiceWindow a, DebugServiceWindow b)
        {
            // Sorts by Name using the current culture's string comparison.
            return string.Compare(a.Service.Name, b.Service.Name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static DebugService()
        {
            // The comparer is built once and shared by all instances.
            DebugServiceWindowByAlphabetical = Comparer<DebugServiceWindow>.Create(CompareByDebugServiceWindowName);
        }
    }

    public abstract class DebuggerServiceBase : IDebuggerService, IUse<DebugService>
    {
        public abstract string Name { get; }

        public abstract void DrawGUI();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void DoUpdate(float deltaTime)
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Bind(DebugService service)
        {
            // Binding a debugger to the DebugService registers it there; Unbind removes it.
            service.RegisterDebugService(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Unbind(DebugService service)
        {
            service.DeregisterDebugService(this);
        }
    }
}
