using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PelroRix;

namespace Alririo.CareCenter.ACCUIElements
{
    #region
    /// <summary>
    /// Dialog
    /// </summary>
    /// <parameters>
    /// string Title
    /// string Text
    /// ComboBox
    /// UserControl Obj
    /// </parameters>
    /// <returns>
    /// 0 : null
    /// 1 : OK
    /// 2 : Cancel
    /// else : you know what i mean
    /// </returns>
    #endregion
    public class Dialog
    {

        private static Dialog _instance;

        private DialogType_E2 DialogType_HWChangeDetection;
        private DialogType_Batterycalibration DialogType_Batterycalibration;

        /// <summary>
        /// Lazy singleton with no locking; it is meant to be read from the UI thread only.
        /// </summary>
        public static Dialog Box
        {
            get
            {
                if (_instance == null) _instance = new Dialog();
                return _instance;
            }
        }

        private Dialog() { }


        /// <summary>
        /// Must be called before _Show(Type.Batterycalibration) or
        /// Change_dgBatterycalibration_status, since both use this field with no null check.
        /// </summary>
        public void New_DialogType_Batterycalibration(){
            DialogType_Batterycalibration = new DialogType_Batterycalibration();
        }

        /// <summary>
        /// Lets a caller switch the second button while the modal dialog is still open; the dialog
        /// marshals the change onto its own dispatcher.
        /// </summary>
        public void Change_dgBatterycalibration_status(string status) {
            DialogType_Batterycalibration.dBox5btn2_status(status);
        }

        /// <summary>
        /// Must be called before _Show(Type.E2); each call replaces the stored instance, so a
        /// closed window is not shown again.
        /// </summary>
        public void New_DialogTyp_HWChangeDetection() {
            DialogType_HWChangeDetection = new DialogType_E2();
        }

        /// <summary>
        /// Each type expects its own arg class and casts it directly, so a mismatched arg throws
        /// InvalidCastException. The return value is the button code the dialog recorded, and 0
        /// when none was recorded.
        /// </summary>
        public int _Show(Type _type, object arg)
        {
            switch (_type)
            {
                case Type.A:
                    {
                        DialogType_A dialog_A = new DialogType_A();
                        dialog_A.ShowDlg(arg);
                        // Type A is shown modeless, so no click value exists by the time this
                        // returns.
                        return 0;
                    }
                case Type.A2:
                    {                        
                        DialogType_A2 dialog_A2 = new DialogType_A2();
                        dialog_A2.ShowDlg(arg);                        
                        return dialog_A2.getClickValue();
                    }
                case Type.B:
                    {
                        DialogType_B dialog_B = new DialogType_B();
                        dialog_B.ShowDlg(arg);
                        return dialog_B.getClickValue();
                    }
                case Type.B_1Btn: 
                    {
                        DialogType_B_oneBtn dialog_B_1Btn = new DialogType_B_oneBtn();
                        dialog_B_1Btn.ShowDlg(arg);
                        return dialog_B_1Btn.getClickValue();
                    }
                case Type.C:
                    {
                        DialogType_C dialog_C = new DialogType_C();
                        dialog_C.ShowDlg(arg);
                        return dialog_C.getClickValue();
                    }
                case Type.D:
                    {
                        DialogType_D dialog_D = new DialogType_D();
                        dialog_D.ShowDlg(arg);
                        return dialog_D.getClickValue();
                    }
                case Type.E:
                    {
                        DialogType_E dialog_E = new DialogType_E();
                        dialog_E.ShowDlg(arg);
                        return dialog_E.getClickValue();
                    }
                case Type.S:
                    {
                        DialogType_S dialog_S = new DialogType_S();
                        dialog_S.ShowDlg(arg);
                        return dialog_S.getClickValue();
                    }
                case Type.S_NoService:
                    {
                        DialogType_S_NoService dialog_S_NoService = new DialogType_S_NoService();
                        dialog_S_NoService.ShowDlg(arg);
                        return dialog_S_NoService.getClickValue();
                    }
                // E2 and Batterycalibration reuse instances made by the New_ methods instead of
                // creating one per call.
                case Type.E2:
                    {
                        DialogType_HWChangeDetection.ShowDlg(arg);
                        return DialogType_HWChangeDetection.getClickValue();
                    }
                case Type.Batterycalibration:
                    {
                        DialogType_Batterycalibration.ShowDlg(arg);
                        return DialogType_Batterycalibration.getClickValue();
                    }
                default:
                    {
                        return 0;
                    }
            }
        }

        public enum Type
        {
            /// <para>arg:(string title, UserControl window)</para>
            A = 0,

            /// <summary>
            /// 為了AS提供的ACCgui的CPPlayerActivity客製化 因為設計選項過於複雜 limit to not be used.
            /// </summary>
            /// <para>arg:(string title, UserControl window)</para>
            A2 = A + 1,

            /// <para>arg:(string title, string contex , string img ,string btn1text, string btn2text"Null" )</para>
            B = A2 + 1,

            /// <para>arg:(string title, string contex , string img ,string btn1text )</para>
            B_1Btn = B + 1,

            /// <summary>
            /// dropdown for diagnostics
            /// </summary>
            /// <para>arg:(string title, string context, string btn1 , string bnt2 ,List<string>)</para>
            C = B_1Btn + 1,

            /// <summary>
            /// dropdown s3 for summary page
            /// </summary>
            /// <para>arg:(string title, string context, string img, string btn1 , string bnt2,List<string>)</para>
            D = C + 1,

            /// <para>arg:(string title, string contex , string btn1text, string btn2text)</para>
            E = D + 1,

            /// <para>arg:(string title, string contex , string img ,string btn1text, string btn2text "NULL")</para>
            S = E + 1,

            /// <summary>
            /// Display for No service message
            /// </summary>
            /// <para>arg:(string title, string context)</para>
            S_NoService = S + 1,

            /// <summary>
            /// dropdown for HWChangeDetection
            /// HWChangeDetection only , other side please do not use.
            /// </summary>
            E2 = S_NoService + 1,

            /// <summary>
            /// Values run on from A = 0 in declaration order, so inserting a member renumbers every
            /// one after it.
            /// </summary>
            Batterycalibration =E2 + 1,



        };



    }
}
