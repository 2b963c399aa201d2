/*
 * Builds one shared set of brushes and button images for the states of tabs, footer buttons and
 * the top bar, chosen once from the environment. The first read of Instance runs the private
 * constructor, which calls LoadStyle. LoadStyle picks the light palette in accStyle for the
 * Consumer model type and the dark palette in quatelinStyle otherwise. Each palette sets the
 * footer colors directly, then chooses top bar colors by brand substring, then loads arrow and
 * stop images from a DPI-numbered resource folder. Because this runs only once, a later change in
 * model type, brand or DPI is not picked up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Alririo.CareCenter.ACCUtilities;
using static Alririo.CareCenter.Plugin.ACCPlugin;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Callers read the resource for each state from the public fields below. The class only
    /// supplies brushes and images and does not track control state itself.
    /// </summary>
    class BtnStyleResource
    {
        #region Resource
        /// <summary>
        /// Background of the tab strip; tab_bg_line is its separator line color.
        /// </summary>
        public Brush tab_bg_color;

        public Brush tab_bg_line;

        /// <summary>
        /// Footer button colors have four states, Normal, Hover, Press and Disable. Each palette
        /// sets a background, text and border brush for every state.
        /// </summary>
        public Brush foot_bg_color_Normal;
        public Brush foot_bg_color_Hover;
        public Brush foot_bg_color_Press;
        public Brush foot_bg_color_Disable;

        public Brush foot_text_color_Normal;
        public Brush foot_text_color_Hover;
        public Brush foot_text_color_Press;
        public Brush foot_text_color_Disable;

        public Brush foot_border_color_Normal;
        public Brush foot_border_color_Hover;
        public Brush foot_border_color_Press;
        public Brush foot_border_color_Disable;

        /// <summary>
        /// Top bar background and text have three states, Select, Hover and Normal, and the divider
        /// line has Enable and Disable variants.
        /// </summary>
        public Brush top_color_Select;
        public Brush top_color_Hover;
        public Brush top_color_Normal;

        public Brush top_text_color_Select;
        public Brush top_text_color_Hover;
        public Brush top_text_color_Normal;

        public Brush top_line_Enable;
        public Brush top_line_Disable;

        /// <summary>
        /// Image suffixes follow the file names: _n normal, _m hover, _p press, _d disable. The
        /// xx_img fields make this mapping explicit with btn_stop_n/m/p/d.
        /// </summary>
        public BitmapImage arrowL_n;
        public BitmapImage arrowL_m;
        public BitmapImage arrowL_p;
        public BitmapImage arrowL_d;

        public BitmapImage arrowR_n;
        public BitmapImage arrowR_m;
        public BitmapImage arrowR_p;
        public BitmapImage arrowR_d;

        /// <summary>
        /// Loaded from btn_stop_*.png files in the same folder as the arrows.
        /// </summary>
        public BitmapImage xx_img_Normal;
        public BitmapImage xx_img_Hover;
        public BitmapImage xx_img_Press;
        public BitmapImage xx_img_Disable;
        #endregion

        #region Instance
        /// <summary>
        /// Stays null until the first read of Instance.
        /// </summary>
        private static BtnStyleResource _instance;
        public static BtnStyleResource Instance
        {
            get
            {
                // The first caller triggers LoadStyle and its CheckEnvironment calls, so the
                // environment must be readable by then; later callers get the same object.
                if (_instance == null)
                {
                    _instance = new BtnStyleResource();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain the resources.
        /// </summary>
        private BtnStyleResource()
        {
            LoadStyle();
        } 
        #endregion
        private void LoadStyle()
        {
            // Only ModelType.Consumer gets the light palette. Every other model type falls through to
            // the dark QuateLin palette.
            if (CheckEnvironment.Instance.CheckModelType() == ModelType.Consumer)
            {
                // Both palette methods set every public field; accStyle loads images from the ACC
                // tree and quatelinStyle from the QuateLin tree.
                accStyle();
            }
            else//QuateLin
            {
                quatelinStyle();
            }
        }
        
        /// <summary>
        /// Light palette: hovered and pressed footer buttons get the green border #FF83B81A, and a
        /// pressed button fills green.
        /// </summary>
        private void accStyle()
        {
            // BrushConverter parses hex strings. A six-digit form such as "#83b81a" gets full
            // alpha, so it equals "#FF83B81A".
            BrushConverter brushConverter = new BrushConverter();
            tab_bg_color = (Brush)brushConverter.ConvertFrom("#FFE7E7E7");
            tab_bg_line = (Brush)brushConverter.ConvertFrom("#FF464646");

            foot_bg_color_Normal = (Brush)brushConverter.ConvertFrom("#FFE4E4E4");
            foot_text_color_Normal = (Brush)brushConverter.ConvertFrom("#FF5D5D5D");
            foot_border_color_Normal = (Brush)brushConverter.ConvertFrom("#FFB6B6B6");

            foot_bg_color_Hover = (Brush)brushConverter.ConvertFrom("#FFF1F1F1");
            foot_text_color_Hover = (Brush)brushConverter.ConvertFrom("#FF313131");
            foot_border_color_Hover = (Brush)brushConverter.ConvertFrom("#FF83B81A");

            // Press is the only footer state whose text turns white, #FFFFFFFF.
            foot_bg_color_Press = (Brush)brushConverter.ConvertFrom("#FF9CCD51");
            foot_text_color_Press = (Brush)brushConverter.ConvertFrom("#FFFFFFFF");
            foot_border_color_Press = (Brush)brushConverter.ConvertFrom("#FF83B81A");

            // Disabled footer buttons use pale grays close to the background, #FFF5F5F5 fill and
            // #FFAAAAAA text.
            foot_bg_color_Disable = (Brush)brushConverter.ConvertFrom("#FFF5F5F5");
            foot_text_color_Disable = (Brush)brushConverter.ConvertFrom("#FFAAAAAA");
            foot_border_color_Disable = (Brush)brushConverter.ConvertFrom("#FFEBEBEB");

            // The brand is matched by case-sensitive substring, and "alririo" is tested before
            // "founder". A brand string containing neither falls to the last branch.
            if (CheckEnvironment.Instance.CheckBrand().Contains("alririo"))
            {
                // In the light palette the selected tab's text uses the same green as its
                // background, #83b81a.
                top_color_Select = (Brush)brushConverter.ConvertFrom("#83b81a");
                top_color_Hover = (Brush)brushConverter.ConvertFrom("#4d4d4d");
                // top_color_Normal matches tab_bg_color, #FFE7E7E7, so unselected tabs blend into
                // the tab strip.
                top_color_Normal = (Brush)brushConverter.ConvertFrom("#FFE7E7E7");

                top_text_color_Select = (Brush)brushConverter.ConvertFrom("#83b81a");
                top_text_color_Hover = (Brush)brushConverter.ConvertFrom("#999999");
                top_text_color_Normal = (Brush)brushConverter.ConvertFrom("#999999");

                top_line_Enable = (Brush)brushConverter.ConvertFrom("#FF464646");
                // The disabled line also uses the strip color, so it does not show against the
                // strip.
                top_line_Disable = (Brush)brushConverter.ConvertFrom("#FFE7E7E7");
            }
            else if (CheckEnvironment.Instance.CheckBrand().Contains("founder"))
            {
                // The founder brand swaps the green select color for orange #FFEA5703 and uses a
                // lighter normal background, #FFF5F5F5.
                top_color_Select = (Brush)brushConverter.ConvertFrom("#FFEA5703");
                top_color_Hover = (Brush)brushConverter.ConvertFrom("#4d4d4d");
                top_color_Normal = (Brush)brushConverter.ConvertFrom("#FFF5F5F5");

                top_text_color_Select = (Brush)brushConverter.ConvertFrom("#FFEA5703");
                top_text_color_Hover = (Brush)brushConverter.ConvertFrom("#999999");
                top_text_color_Normal = (Brush)brushConverter.ConvertFrom("#999999");

                // #464646 equals #FF464646, the same line color as the alririo branch.
                top_line_Enable = (Brush)brushConverter.ConvertFrom("#464646");
                top_line_Disable = (Brush)brushConverter.ConvertFrom("#FFF5F5F5");
            }
            else//QuateLin
            {
                // This branch matches the "alririo" one except for top_line_Enable, which is
                // #FF4D4D4D instead of #FF464646.
                top_color_Select = (Brush)brushConverter.ConvertFrom("#83b81a");
                top_color_Hover = (Brush)brushConverter.ConvertFrom("#4d4d4d");
                top_color_Normal = (Brush)brushConverter.ConvertFrom("#FFE7E7E7");

                top_text_color_Select = (Brush)brushConverter.ConvertFrom("#83b81a");
                top_text_color_Hover = (Brush)brushConverter.ConvertFrom("#999999");
                top_text_color_Normal = (Brush)brushConverter.ConvertFrom("#999999");

                top_line_Enable = (Brush)brushConverter.ConvertFrom("#FF4D4D4D");
                top_line_Disable = (Brush)brushConverter.ConvertFrom("#FFE7E7E7");
            }

            // The DPI number becomes a folder name. For example, 120 gives
            // ".../ACC/Alririo/120/btn_arrow_l_n.png". There is no fallback to 96 here, so every
            // DPI CheckDPI can return needs its own image folder.
            String strDPI = CheckEnvironment.Instance.CheckDPI().ToString();
            // Each image field gets its own BitmapImage, built from a relative pack URI into the
            // resources of the ACCUIElements assembly.
            arrowL_n = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + strDPI + "/btn_arrow_l_n.png", UriKind.Relative));
            arrowL_m = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + strDPI + "/btn_arrow_l_m.png", UriKind.Relative));
            arrowL_p = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + strDPI + "/btn_arrow_l_p.png", UriKind.Relative));
            arrowL_d = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + strDPI + "/btn_arrow_l_d.png", UriKind.Relative));
            arrowR_n = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + strDPI + "/btn_arrow_r_n.png", UriKind.Relative));
            arrowR_m = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + strDPI + "/btn_arrow_r_m.png", UriKind.Relative));
            arrowR_p = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + strDPI + "/btn_arrow_r_p.png", UriKind.Relative));
            arrowR_d = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + strDPI + "/btn_arrow_r_d.png", UriKind.Relative));
            xx_img_Normal = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + strDPI + "/btn_stop_n.png", UriKind.Relative));
            xx_img_Hover = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + strDPI + "/btn_stop_m.png", UriKind.Relative));
            xx_img_Press = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + strDPI + "/btn_stop_p.png", UriKind.Relative));
            xx_img_Disable = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + strDPI + "/btn_stop_d.png", UriKind.Relative));
        }
        /// <summary>
        /// Dark palette: each footer border equals its background, so only the fill and the text
        /// show the state. The text stays #cccccc except when disabled, #4d4d4d.
        /// </summary>
        private void quatelinStyle()
        {
            BrushConverter brushConverter = new BrushConverter();
            // #2e2e2e is reused below as top_color_Normal and top_line_Disable, so unselected tabs
            // and disabled lines merge with the strip.
            tab_bg_color = (Brush)brushConverter.ConvertFrom("#2e2e2e");
            tab_bg_line = (Brush)brushConverter.ConvertFrom("#464646");

            foot_bg_color_Normal = (Brush)brushConverter.ConvertFrom("#404040");
            foot_text_color_Normal = (Brush)brushConverter.ConvertFrom("#cccccc");
            foot_border_color_Normal = (Brush)brushConverter.ConvertFrom("#404040");

            foot_bg_color_Hover = (Brush)brushConverter.ConvertFrom("#555555");
            foot_text_color_Hover = (Brush)brushConverter.ConvertFrom("#cccccc");
            foot_border_color_Hover = (Brush)brushConverter.ConvertFrom("#555555");

            foot_bg_color_Press = (Brush)brushConverter.ConvertFrom("#666666");
            foot_text_color_Press = (Brush)brushConverter.ConvertFrom("#cccccc");
            foot_border_color_Press = (Brush)brushConverter.ConvertFrom("#666666");

            foot_bg_color_Disable = (Brush)brushConverter.ConvertFrom("#333333");
            foot_text_color_Disable = (Brush)brushConverter.ConvertFrom("#4d4d4d");
            foot_border_color_Disable = (Brush)brushConverter.ConvertFrom("#333333");

            if (CheckEnvironment.Instance.CheckBrand().Contains("alririo"))
            {
                top_color_Select = (Brush)brushConverter.ConvertFrom("#83b81a");
                top_color_Hover = (Brush)brushConverter.ConvertFrom("#4d4d4d");
                top_color_Normal = (Brush)brushConverter.ConvertFrom("#2e2e2e");

                // The selected text green #9bd71e is lighter than the selected background #83b81a;
                // in the light palette both are #83b81a.
                top_text_color_Select = (Brush)brushConverter.ConvertFrom("#9bd71e");
                top_text_color_Hover = (Brush)brushConverter.ConvertFrom("#999999");
                top_text_color_Normal = (Brush)brushConverter.ConvertFrom("#999999");

                top_line_Enable = (Brush)brushConverter.ConvertFrom("#464646");
                top_line_Disable = (Brush)brushConverter.ConvertFrom("#2e2e2e");
            }
            else if (CheckEnvironment.Instance.CheckBrand().Contains("founder"))
            {
                // Founder again uses orange #FFEA5703 for both the selected background and text;
                // the rest matches the alririo branch.
                top_color_Select = (Brush)brushConverter.ConvertFrom("#FFEA5703");
                top_color_Hover = (Brush)brushConverter.ConvertFrom("#4d4d4d");
                top_color_Normal = (Brush)brushConverter.ConvertFrom("#2e2e2e");

                top_text_color_Select = (Brush)brushConverter.ConvertFrom("#FFEA5703");
                top_text_color_Hover = (Brush)brushConverter.ConvertFrom("#999999");
                top_text_color_Normal = (Brush)brushConverter.ConvertFrom("#999999");

                top_line_Enable = (Brush)brushConverter.ConvertFrom("#464646");
                top_line_Disable = (Brush)brushConverter.ConvertFrom("#2e2e2e");
            }
            else//QuateLin
            {
                // This branch is identical to the "alririo" branch above.
                top_color_Select = (Brush)brushConverter.ConvertFrom("#83b81a");
                top_color_Hover = (Brush)brushConverter.ConvertFrom("#4d4d4d");
                top_color_Normal = (Brush)brushConverter.ConvertFrom("#2e2e2e");

                top_text_color_Select = (Brush)brushConverter.ConvertFrom("#9bd71e");
                top_text_color_Hover = (Brush)brushConverter.ConvertFrom("#999999");
                top_text_color_Normal = (Brush)brushConverter.ConvertFrom("#999999");

                top_line_Enable = (Brush)brushConverter.ConvertFrom("#464646");
                top_line_Disable = (Brush)brushConverter.ConvertFrom("#2e2e2e");
            }

            // The folder layout is the same as in the light palette, under the QuateLin root, for
            // example ".../QuateLin/Alririo/144/btn_stop_p.png".
            String strDPI = CheckEnvironment.Instance.CheckDPI().ToString();
            arrowL_n = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + strDPI + "/btn_arrow_l_n.png", UriKind.Relative));
            arrowL_m = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + strDPI + "/btn_arrow_l_m.png", UriKind.Relative));
            arrowL_p = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + strDPI + "/btn_arrow_l_p.png", UriKind.Relative));
            arrowL_d = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + strDPI + "/btn_arrow_l_d.png", UriKind.Relative));
            arrowR_n = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + strDPI + "/btn_arrow_r_n.png", UriKind.Relative));
            arrowR_m = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + strDPI + "/btn_arrow_r_m.png", UriKind.Relative));
            arrowR_p = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + strDPI + "/btn_arrow_r_p.png", UriKind.Relative));
            arrowR_d = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + strDPI + "/btn_arrow_r_d.png", UriKind.Relative));
            // Stop images follow the same four-state naming as the arrows.
            xx_img_Normal = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + strDPI + "/btn_stop_n.png", UriKind.Relative));
            xx_img_Hover = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + strDPI + "/btn_stop_m.png", UriKind.Relative));
            xx_img_Press = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + strDPI + "/btn_stop_p.png", UriKind.Relative));
            xx_img_Disable = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + strDPI + "/btn_stop_d.png", UriKind.Relative));
        }

    }
}
