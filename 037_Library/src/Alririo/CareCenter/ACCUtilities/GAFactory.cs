/*
 * Reports user actions to Google Analytics as pixel GET requests, one pair of host name and
 * account id per feature area and edition. CreateGAClient works out the edition from the machine's
 * model type and stores it, with the requested key, in static fields. It then has
 * CreatePropertyClient build a key-specific property object that picks one host/account pair at
 * random, and hands that one pair to a new key-specific client. Each SendData overload fills the
 * client's GAData, overwrites the shared static key and calls SendRequest, which builds the query
 * and cookie text and fires an asynchronous request whose response is only closed. The static
 * edition, key, first-launch flag and Tools instance are shared by every client in the process.
 */
using LogDebug;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Timers;
using System.Windows;
using static Alririo.CareCenter.ACCUtilities.GAFactory;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// GAClient Class
    /// Member:
    /// SendData(ActionName actionName, ActionValue actionValue, bool isMainUI)
    /// SendData(ActionName pluginName, ActionValue tabName)
    /// SendData(ActionName tabName, ActionValue clickAction, string details = null)
    /// </summary>
    public class GAFactory
    {
        /// <summary>
        /// Edition used for every request; each CreateGAClient call overwrites it, so all clients
        /// send the edition chosen by the most recent call.
        /// </summary>
        public static GADefine.AppName _appName;
        /// <summary>
        /// Last key written by either CreateGAClient or any client's SendData; it is shared, so it
        /// reflects whichever client acted last rather than one client's own key.
        /// </summary>
        public static GADefine.KeyName _keyName;

        public GAFactory()
        {
        }

        /// <summary>
        /// Returns a ready client for KeyName, or null when the key is not among the sixteen cases.
        /// The property client is built first so its randomly chosen pair can be pushed into the
        /// new client through UpdateProperty; without that step the client's table stays empty and
        /// SendRequest sends nothing.
        /// </summary>
        public IGA CreateGAClient(GADefine.KeyName KeyName)
        {
            // The model string is lowercased and trimmed before comparison, so " Commercial " and
            // "COMMERCIAL" both select the ControlCenter edition; any other text, including an
            // empty string, falls through to CareCenter.
            string p_model = CheckEnvironment.Instance.CheckModelTypeStr().ToLowerInvariant().Trim();
            if (p_model == "commercial")
            {
                _appName = GADefine.AppName.ControlCenter;
            }
            else
            {
                _appName = GADefine.AppName.CareCenter;
            }
            // Stored before CreatePropertyClient runs, although that method takes the key as an
            // argument and does not read this field.
            _keyName = KeyName;

            IGA _IGA = null;


            // Both switches here and in CreatePropertyClient list the same sixteen keys, so the
            // property object is null only in the cases where this method also returns null and
            // never dereferences it.
            IProperty _IPropertyPlugin = CreatePropertyClient(_appName, _keyName);

            // Every case follows one pattern: construct the subclass whose getKey matches the
            // case, then copy in the single host/account pair that the property object chose.
            switch (KeyName)
            {
                case GADefine.KeyName.MainUI:
                    _IGA = new GAClientMainUI();
                    // GetProperty builds a new one-entry dictionary, so each client holds its own
                    // table and later changes to the property object do not reach it.
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                case GADefine.KeyName.Tab:
                    _IGA = new GAClientTab();
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                case GADefine.KeyName.My_System:
                    _IGA = new GAClientMy_System();
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                case GADefine.KeyName.Health_Monitor:
                    _IGA = new GAClientHealth_Monitor();
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                case GADefine.KeyName.Tune_up:
                    _IGA = new GAClientTuneup();
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                case GADefine.KeyName.Recovery_Management:
                    _IGA = new GAClientRecovery_Management();
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                case GADefine.KeyName.Software_Assembler:
                    _IGA = new GAClientSoftware_Assembler();
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                case GADefine.KeyName.AOM_Agent:
                    _IGA = new GAClientAOM_Agent();
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                case GADefine.KeyName.Update:
                    _IGA = new GAClientUpdate();
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                case GADefine.KeyName.Control_Panel:
                    _IGA = new GAClientControl_Panel();
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                case GADefine.KeyName.Support:
                    _IGA = new GAClientSupport();
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                case GADefine.KeyName.Checkup:
                    _IGA = new GAClientCheckup();
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                case GADefine.KeyName.Notification:
                    _IGA = new GAClientNotification();
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                case GADefine.KeyName.Setting:
                    _IGA = new GAClientSetting();
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                case GADefine.KeyName.Information:
                    _IGA = new GAClientInformation();
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                case GADefine.KeyName.Monitor:
                    _IGA = new GAClientMonitor();
                    _IGA.UpdateProperty(_IPropertyPlugin.GetProperty());
                    break;
                // An unlisted key leaves the client null; callers must check the result before
                // calling SendData.
                default:
                    break;
            }
            // Two calls with the same key can return clients bound to different hosts, because
            // each call builds a fresh property object that draws its own random pair.
            return _IGA;
        }

        /// <summary>
        /// Returns a property object with its host and account already chosen, or null for a key
        /// not listed; the ControlCenter edition uses the QuateLin tables, every other edition the ACC
        /// tables.
        /// </summary>
        public IProperty CreatePropertyClient(GADefine.AppName AppName, GADefine.KeyName KeyName)
        {
            // Stays null for a key outside the listed cases, and SetProperty is never called in
            // that path.
            IProperty _IProperty = null;
            // Only the ControlCenter edition takes the QuateLin branch; every other AppName value,
            // not just CareCenter, gets the ACC tables.
            if (GADefine.AppName.ControlCenter == AppName)
            {   // QuateLin
                // SetProperty must run right after construction; GetProperty before it would
                // return a pair of empty strings instead of a real host and account.
                switch (KeyName)
                {
                    case GADefine.KeyName.MainUI:
                        _IProperty = new PropertyClient_QuateLin_MainUI();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Tab:
                        _IProperty = new PropertyClient_QuateLin_Tab();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.My_System:
                        _IProperty = new PropertyClient_QuateLin_My_System();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Health_Monitor:
                        _IProperty = new PropertyClient_QuateLin_Health_Monitor();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Tune_up:
                        _IProperty = new PropertyClient_QuateLin_Tuneup();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Recovery_Management:
                        _IProperty = new PropertyClient_QuateLin_Recovery_Management();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Software_Assembler:
                        _IProperty = new PropertyClient_QuateLin_Software_Assembler();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.AOM_Agent:
                        _IProperty = new PropertyClient_QuateLin_AOM_Agent();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Update:
                        _IProperty = new PropertyClient_QuateLin_Update();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Control_Panel:
                        _IProperty = new PropertyClient_QuateLin_Control_Panel();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Support:
                        _IProperty = new PropertyClient_QuateLin_Support();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Checkup:
                        _IProperty = new PropertyClient_QuateLin_Checkup();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Notification:
                        _IProperty = new PropertyClient_QuateLin_Notification();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Setting:
                        _IProperty = new PropertyClient_QuateLin_Setting();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Information:
                        _IProperty = new PropertyClient_QuateLin_Information();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Monitor:
                        _IProperty = new PropertyClient_QuateLin_Monitor();
                        _IProperty.SetProperty();
                        break;
                    default:
                        break;
                }
            }
            else
            {   // ACC: Default
                // Same sixteen keys as the QuateLin branch, mapped to the ACC tables, so changing
                // the key set means editing both switches and the one in CreateGAClient.
                switch (KeyName)
                {
                    case GADefine.KeyName.MainUI:
                        _IProperty = new PropertyClient_ACC_MainUI();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Tab:
                        _IProperty = new PropertyClient_ACC_Tab();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.My_System:
                        _IProperty = new PropertyClient_ACC_My_System();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Health_Monitor:
                        _IProperty = new PropertyClient_ACC_Health_Monitor();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Tune_up:
                        _IProperty = new PropertyClient_ACC_Tuneup();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Recovery_Management:
                        _IProperty = new PropertyClient_ACC_Recovery_Management();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Software_Assembler:
                        _IProperty = new PropertyClient_ACC_Software_Assembler();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.AOM_Agent:
                        _IProperty = new PropertyClient_ACC_AOM_Agent();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Update:
                        _IProperty = new PropertyClient_ACC_Update();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Control_Panel:
                        _IProperty = new PropertyClient_ACC_Control_Panel();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Support:
                        _IProperty = new PropertyClient_ACC_Support();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Checkup:
                        _IProperty = new PropertyClient_ACC_Checkup();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Notification:
                        _IProperty = new PropertyClient_ACC_Notification();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Setting:
                        _IProperty = new PropertyClient_ACC_Setting();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Information:
                        _IProperty = new PropertyClient_ACC_Information();
                        _IProperty.SetProperty();
                        break;
                    case GADefine.KeyName.Monitor:
                        _IProperty = new PropertyClient_ACC_Monitor();
                        _IProperty.SetProperty();
                        break;
                    default:
                        break;
                }
            }
            // The returned object already holds its chosen pair; calling SetProperty on it again
            // may choose the other pair.
            return _IProperty;
        }

        /// <summary>
        /// One Tools instance shared by all clients; it supplies the user text, the first-launch
        /// check and the domain hash used in the cookie text.
        /// </summary>
        private static Tools t = new Tools();

        #region GAClient Class
        /// <summary>
        /// Base client holding the whole send logic; subclasses change only getKey, which decides
        /// the key written to the shared static field and, for two of the overloads, the key index
        /// sent in the event text.
        /// </summary>
        public class GAClientGeneral : IGA
        {
            /// <summary>
            /// Host/account table for this client; SendRequest reads only its first entry, so it is
            /// expected to hold exactly the one pair that UpdateProperty supplies.
            /// </summary>
            private Dictionary<string, string> property = new Dictionary<string, string>();
            /// <summary>
            /// Replaces the table by reference, so the dictionary passed in is shared with the
            /// caller rather than copied.
            /// </summary>
            public virtual void UpdateProperty(Dictionary<string, string> p) { property = p; }

            /// <summary>
            /// One GAData per client, reused by every SendData call; because it is a struct,
            /// SendRequest works on a copy taken at the moment of the call.
            /// </summary>
            private GAData gaData = new GAData();
            /// <summary>
            /// Base default is Support; each subclass overrides it with its own key.
            /// </summary>
            public virtual GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Support;
            }
            /// <summary>
            /// Event path that always reports under the MainUI key index whatever getKey returns,
            /// and that carries the text from Tools.UserInfoHandle as the user-defined cookie
            /// value. It is the only overload that can turn the action into FirstClicked_Plugin.
            /// </summary>
            public virtual bool SendData(GADefine.ActionName actionName, GADefine.ActionValue actionValue, bool isMainUI)
            {
                string userDefine = t.UserInfoHandle();

                // Updates the shared key even though gaData.keyName below is fixed to MainUI, so
                // the static field and the sent key can differ for this overload.
                GAFactory._keyName = getKey();

                gaData.appName = GAFactory._appName;
                gaData.keyName = GADefine.KeyName.MainUI;
                gaData.actionName = actionName;
                gaData.actionValue = actionValue;
                gaData.userDefine = userDefine;

                // The flag is static, so the first-launch check runs once per process, on the
                // first call of this overload by any client; every later call skips it.
                if (GAFactory._bNeedToCheckFirstLaunch)
                {
                    // If CheckFirstLaunch returns true, the caller's action name is replaced, so
                    // the first such event reports FirstClicked_Plugin instead of the requested
                    // action; its action value stays as passed.
                    bool result = t.CheckFirstLaunch();

                    if (result)
                    {
                        gaData.actionName = GADefine.ActionName.FirstClicked_Plugin;
                    }

                    // Cleared whether or not the check returned true, so even a false result ends
                    // checking for the rest of the process.
                    GAFactory._bNeedToCheckFirstLaunch = false;
                }
                // Always returns true: send errors are caught inside SendRequest and the HTTP
                // request completes asynchronously, so the result says nothing about delivery.
                SendRequest(gaData);
                return true;
            }

            /// <summary>
            /// With two arguments, C# binds to this overload rather than the three-parameter one,
            /// because a candidate that needs no default argument is preferred. The key comes from
            /// getKey and the user-defined cookie value is empty.
            /// </summary>
            public virtual bool SendData(GADefine.ActionName pluginName, GADefine.ActionValue tabName)
            {
                GAFactory._keyName = getKey();

                gaData.appName = GAFactory._appName;
                gaData.keyName = GAFactory._keyName;
                gaData.actionName = pluginName;
                gaData.actionValue = tabName;
                // An empty value still produces the "__utmv=hash." cookie segment, only with
                // nothing after the dot.
                gaData.userDefine = string.Empty;
                SendRequest(gaData);
                return true;
            }

            /// <summary>
            /// Same as the two-argument form, but the optional details text becomes the
            /// user-defined cookie value, letting a caller attach free text to a click.
            /// </summary>
            public virtual bool SendData(GADefine.ActionName tabName, GADefine.ActionValue clickAction, string details = null)
            {
                GAFactory._keyName = getKey();

                gaData.appName = GAFactory._appName;
                gaData.keyName = GAFactory._keyName;
                gaData.actionName = tabName;
                gaData.actionValue = clickAction;
                gaData.userDefine = details;
                // Turns a missing details value into an empty string so SendRequest's call to
                // ToString on userDefine has an object to work on.
                if (gaData.userDefine == null) gaData.userDefine = string.Empty;
                SendRequest(gaData);
                return true;
            }
            /// <summary>
            /// Builds the pixel URL from the stored host/account pair and this event and starts an
            /// asynchronous GET. When the network check fails nothing is sent; other failures in
            /// the send path are written to the console and the method returns normally.
            /// </summary>
            public virtual void SendRequest(GAData gaData)
            {
                Log.i("[GAFactory] SendRequest Starts. ActionName: " + gaData.actionName);
                string websitePara = string.Empty;
                string accountPara = string.Empty;
                // Replaced with the hash of the chosen host before any cookie text is built.
                string customVar = "84097795";
                // Only a starting value; in the network branch it is replaced with the
                // CurrentCulture name before being sent.
                string language = CultureInfo.CurrentUICulture.ToString().ToLower();
                // Each enum name is turned into text with ToString, so the sent action name and
                // value are the enum member names as spelled in GADefine.
                string KeyName = gaData.keyName.ToString();
                // This lookup sits outside the try block, so a key missing from KeyIndex_mapping
                // throws KeyNotFoundException out to the SendData caller instead of being logged.
                string KeyIndexName = GADefine.KeyIndex_mapping[KeyName];
                string ActionName = gaData.actionName.ToString();
                string ActionValue = gaData.actionValue.ToString();
                // Also outside the try block; the three-argument overload guarantees a non-null
                // value, while the first overload passes on whatever UserInfoHandle returned.
                string UserDefine = gaData.userDefine.ToString();

                try
                {
                    // Check Network
                    if (!NetWorkStatus.IsNetworkAvailable())
                    {
                        // No retry or queue: with no network the event is dropped after this log
                        // line.
                        Log.d("ACCUtilities::Analytics:Send(): No network.");
                    }
                    else
                    {
                        // Host and account come from the first entry of the table set by
                        // UpdateProperty. If that table is empty, ElementAt throws
                        // ArgumentOutOfRangeException, the outer catch writes it to the console,
                        // and no request is made.
                        websitePara = property.ElementAt<KeyValuePair<string, string>>(0).Key;
                        accountPara = property.ElementAt<KeyValuePair<string, string>>(0).Value;

                        // Year and month are compared separately, so the override applies only to
                        // months before September in the listed years; in any other case the pair
                        // chosen by SetProperty is used.
                        if (DateTime.UtcNow.Year <= 2014 && DateTime.UtcNow.Month < 9)
                        {
                            websitePara = "www.gatest.example";
                            accountPara = "UA-ZZZZZZZZ-2";
                        }

                        // Mark according to: https://developers.google.com/analytics/devguides/collection/other/protocol/
                        StringBuilder builder = new StringBuilder();
                        // Query parameters are appended as raw text without URL encoding, so the
                        // host, names and user text reach the URL exactly as built here.
                        builder.Append("http://www.google-analytics.com/__utm.gif");
                        StringBuilder cookies = new StringBuilder();
                        builder.Append("?utmwv=0.0.1");
                        builder.Append("&utms=1");
                        // Seeding from a new GUID's hash gives each call its own sequence, so two
                        // requests made in the same clock tick still get different numbers.
                        Random Rnd = new Random(Guid.NewGuid().GetHashCode());
                        // Next with bounds 0 and 2000000000 yields 0 through 1999999999, since the
                        // upper bound is exclusive.
                        builder.Append("&utmn=" + Rnd.Next(0, 2000000000));
                        builder.Append("&utmhn=" + websitePara);
                        // Event text pairs the key index with the action name and then with the
                        // action value; key index "k", action "Open" and value "Click" give
                        // "&utme=8(k!Open)9(k!Click)".
                        builder.Append("&utme=8(" + KeyIndexName + "!" + ActionName + ")9(" + KeyIndexName + "!" + ActionValue + ")");
                        // Overwrites the UI culture value read earlier, so utmul carries the
                        // formatting culture name in its original case, such as "en-US".
                        language = CultureInfo.CurrentCulture.ToString();
                        builder.Append("&utmul=" + language);
                        builder.Append("&utmr=0");
                        builder.Append("&utmp=/");
                        // Account id from the chosen pair, or the test one when the date override
                        // above applied.
                        builder.Append("&utmac=" + accountPara);
                        // The host's hash heads all three cookie segments, so one host always
                        // yields the same cookie prefix.
                        customVar = t.domainhash(websitePara);
                        // Cookie text is built in its own builder and appended to the URL as a
                        // whole after all segments are done.
                        cookies.Append("&utmcc=__utma=" + customVar);
                        Rnd = new Random(Guid.NewGuid().GetHashCode());
                        cookies.Append("." + Rnd.Next(0, 2000000000));
                        // Culture built from the name chosen above; it only parses the all-digit
                        // epoch string and does not change the result.
                        IFormatProvider culture = new CultureInfo(language);
                        // The parsed value has no time zone, while DateTime.Now is local time, so
                        // the seconds below count local wall-clock time from the Unix epoch; at
                        // UTC+8 the count is 28800 higher than one based on UTC.
                        DateTime time1 = DateTime.ParseExact("19700101000000", "yyyyMMddHHmmss", culture);
                        DateTime time2 = DateTime.Now;
                        TimeSpan timeSpan = new TimeSpan(time1.Ticks);
                        TimeSpan timeSpan1 = new TimeSpan(time2.Ticks);
                        // Duration makes the difference non-negative, so a clock set before the
                        // epoch still yields a positive count.
                        TimeSpan timeSpan2 = timeSpan1.Subtract(timeSpan).Duration();
                        // The same truncated seconds value is written three times into __utma;
                        // with 1000 seconds and random 42 the segment reads
                        // "__utma=H.42.1000.1000.1000.1".
                        cookies.Append("." + (int)timeSpan2.TotalSeconds);
                        cookies.Append("." + (int)timeSpan2.TotalSeconds);
                        cookies.Append("." + (int)timeSpan2.TotalSeconds);
                        cookies.Append("." + 1);
                        // Second segment uses the hash, the seconds value, two fixed ones and a
                        // fixed direct-traffic source, for example
                        // "__utmz=H.1000.1.1.utmcsr=(direct)|utmccn=(direct)|utmcmd=(none)".
                        cookies.Append(";+__utmz=" + customVar);
                        cookies.Append("." + (int)timeSpan2.TotalSeconds);
                        cookies.Append("." + 1);
                        cookies.Append("." + 1);
                        cookies.Append(".utmcsr=(direct)|utmccn=(direct)|utmcmd=(none)");
                        // Third segment carries the user-defined text after the hash, for example
                        // "__utmv=H.details".
                        cookies.Append(";+__utmv=" + customVar);
                        cookies.Append("." + UserDefine);
                        cookies.Append(";&utmu=q~");
                        // Format with no arguments leaves the text unchanged unless it contains a
                        // brace; a brace, for example from the user text, throws FormatException,
                        // which the outer catch writes to the console before anything is sent.
                        builder.Append(string.Format(cookies.ToString(), new object[0]));
                        try
                        {
                            // Create itself can throw on a malformed URL; this inner catch handles
                            // that and any setup failure, so the outer catch only sees errors from
                            // building the text.
                            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(string.Format(builder.ToString(), new object[0]));
                            // Timeout is five seconds, given in milliseconds.
                            httpRequest.Timeout = 5000;
                            httpRequest.Method = "GET";
                            // Returns without waiting; RespCallback runs on a thread-pool thread
                            // once the response arrives or the request fails, and this method logs
                            // its end before that happens.
                            httpRequest.BeginGetResponse(new AsyncCallback(RespCallback), httpRequest);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
                Log.i("[GAFactory] SendRequest Ends. ActionName: " + gaData.actionName);
            }


            /// <summary>
            /// Completes the asynchronous GET and closes the response so its connection is
            /// released; the body is never read and every error is swallowed, so delivery failures
            /// leave no trace.
            /// </summary>
            private static void RespCallback(IAsyncResult asynchronousResult)
            {
                HttpWebRequest httpRequest = null;
                HttpWebResponse response = null;
                try
                {
                    httpRequest = (HttpWebRequest)asynchronousResult.AsyncState;
                    // EndGetResponse throws WebException for error status codes and network
                    // failures; the empty catch ignores both, and response then stays null.
                    response = (HttpWebResponse)httpRequest.EndGetResponse(asynchronousResult);
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Closes only a response that was actually obtained; when EndGetResponse
                    // threw, there is nothing to close.
                    if (response != null)
                    {
                        response.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Overrides only getKey; the same pattern repeats for each feature key below, so a new key
        /// needs a subclass here, a case in CreateGAClient and entries in both CreatePropertyClient
        /// switches.
        /// </summary>
        public class GAClientMainUI : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.MainUI;
            }
        }

        public class GAClientTab : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Tab;
            }
        }
        public class GAClientMy_System : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.My_System;
            }
        }
        public class GAClientHealth_Monitor : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Health_Monitor;
            }
        }
        public class GAClientTuneup : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Tune_up;
            }
        }
        public class GAClientRecovery_Management : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Recovery_Management;
            }
        }
        public class GAClientSoftware_Assembler : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Software_Assembler;
            }
        }
        public class GAClientAOM_Agent : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.AOM_Agent;
            }
        }
        public class GAClientUpdate : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Update;
            }
        }
        public class GAClientControl_Panel : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Control_Panel;
            }
        }
        public class GAClientSupport : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Support;
            }
        }
        public class GAClientCheckup : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Checkup;
            }
        }
        public class GAClientNotification : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Notification;
            }
        }
        public class GAClientSetting : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Setting;
            }
        }
        public class GAClientInformation : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Information;
            }
        }
        public class GAClientMonitor : GAClientGeneral
        {
            public override GADefine.KeyName getKey()
            {
                return GADefine.KeyName.Monitor;
            }
        }
        #endregion

        #region Property Class
        /// <summary>
        /// Chooses one host/account pair from the table that a subclass supplies through
        /// getPropertyDict and exposes it as a one-entry dictionary. Call SetProperty before
        /// GetProperty; the chosen pair then stays fixed for the object's life unless SetProperty
        /// is called again.
        /// </summary>
        public class PropertyClientGeneral : IProperty
        {
            /// <summary>
            /// Host chosen by SetProperty; it becomes the key of the entry GetProperty returns.
            /// </summary>
            private string Website = string.Empty;
            /// <summary>
            /// Account id paired with Website; it becomes the value of that entry.
            /// </summary>
            private string TraceID = string.Empty;

            /// <summary>
            /// Base table stays empty, so a plain PropertyClientGeneral keeps both fields empty
            /// after SetProperty.
            /// </summary>
            private Dictionary<string, string> property = new Dictionary<string, string>();
            /// <summary>
            /// Virtual hook; each subclass returns a new dictionary of two pairs on every call.
            /// </summary>
            public virtual Dictionary<string, string> getPropertyDict()
            {
                return property;
            }
            /// <summary>
            /// Picks one entry uniformly at random by index. With the two-entry tables below,
            /// Next(2) returns 0 or 1, so each pair is used by about half of the objects created.
            /// Always returns true, even when the table is empty.
            /// </summary>
            public virtual bool SetProperty()
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict = getPropertyDict();
                // GUID-based seed, so objects created in quick succession do not all draw the same
                // index.
                Random g_Rnd = new Random(Guid.NewGuid().GetHashCode());
                int g_index = 0;

                // Guard for an empty table: Next(0) would return 0 and ElementAt(0) would then
                // throw, so the fields are left unchanged instead.
                if (dict.Count() > 0)
                {
                    // Both reads below use the same index, so host and account always come from
                    // one entry and never mix across pairs.
                    g_index = g_Rnd.Next(dict.Count);
                    Website = dict.ElementAt<KeyValuePair<string, string>>(g_index).Key;
                    TraceID = dict.ElementAt<KeyValuePair<string, string>>(g_index).Value;
                }
                return true;
            }

            /// <summary>
            /// Builds a new one-entry dictionary on every call; the client reads its first entry as
            /// host and account, so the entry count and order matter more than the dictionary type.
            /// </summary>
            public virtual Dictionary<string, string> GetProperty()
            {
                var dictPlugin = new Dictionary<string, string>
                {
                    {Website, TraceID}
                };
                return dictPlugin;
            }
        }

        /// <summary>
        /// MainUI and Tab share the same general pair, so their events go to the same account.
        /// </summary>
        public class PropertyClient_QuateLin_MainUI : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-general-1-1.example", "UA-XXXXXXXX-1" },
                    { "www.quatelin-general-1-2.example", "UA-XXXXXXXX-2" },
                };
                return dict;
            }
        }
        public class PropertyClient_QuateLin_Tab : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-general-1-1.example", "UA-XXXXXXXX-1" },
                    { "www.quatelin-general-1-2.example", "UA-XXXXXXXX-2" },
                };
                return dict;
            }
        }
        public class PropertyClient_QuateLin_My_System : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-plugin-1-1.example", "UA-XXXXXXXX-3" },
                    { "www.quatelin-plugin-1-2.example", "UA-XXXXXXXX-4" },
                };
                return dict;
            }
        }
        public class PropertyClient_QuateLin_Health_Monitor : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-plugin-5-1.example", "UA-XXXXXXXX-11" },
                    { "www.quatelin-plugin-5-2.example", "UA-XXXXXXXX-12" },
                };
                return dict;
            }
        }
        /// <summary>
        /// Tuneup and Software_Assembler share one pair, as do several other keys below, so their
        /// events arrive on the same account and are told apart by key index in the event text.
        /// </summary>
        public class PropertyClient_QuateLin_Tuneup : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-plugin-3-1.example", "UA-XXXXXXXX-7" },
                    { "www.quatelin-plugin-3-2.example", "UA-XXXXXXXX-8" },
                };
                return dict;
            }
        }
        public class PropertyClient_QuateLin_Recovery_Management : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-plugin-4-1.example", "UA-XXXXXXXX-9" },
                    { "www.quatelin-plugin-4-2.example", "UA-XXXXXXXX-10" },
                };
                return dict;
            }
        }
        public class PropertyClient_QuateLin_Software_Assembler : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-plugin-3-1.example", "UA-XXXXXXXX-7" },
                    { "www.quatelin-plugin-3-2.example", "UA-XXXXXXXX-8" },
                };
                return dict;
            }
        }
        public class PropertyClient_QuateLin_AOM_Agent : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-plugin-2-1.example", "UA-XXXXXXXX-5" },
                    { "www.quatelin-plugin-2-2.example", "UA-XXXXXXXX-6" },
                };
                return dict;
            }
        }
        public class PropertyClient_QuateLin_Update : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-plugin-2-1.example", "UA-XXXXXXXX-5" },
                    { "www.quatelin-plugin-2-2.example", "UA-XXXXXXXX-6" },
                };
                return dict;
            }
        }
        public class PropertyClient_QuateLin_Control_Panel : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-plugin-1-1.example", "UA-XXXXXXXX-3" },
                    { "www.quatelin-plugin-1-2.example", "UA-XXXXXXXX-4" },
                };
                return dict;
            }
        }
        public class PropertyClient_QuateLin_Support : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-plugin-4-1.example", "UA-XXXXXXXX-9" },
                    { "www.quatelin-plugin-4-2.example", "UA-XXXXXXXX-10" },
                };
                return dict;
            }
        }
        public class PropertyClient_QuateLin_Checkup : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-plugin-1-1.example", "UA-XXXXXXXX-3" },
                    { "www.quatelin-plugin-1-2.example", "UA-XXXXXXXX-4" },
                };
                return dict;
            }
        }
        public class PropertyClient_QuateLin_Notification : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-plugin-5-1.example", "UA-XXXXXXXX-11" },
                    { "www.quatelin-plugin-5-2.example", "UA-XXXXXXXX-12" },
                };
                return dict;
            }
        }
        public class PropertyClient_QuateLin_Setting : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-plugin-5-1.example", "UA-XXXXXXXX-11" },
                    { "www.quatelin-plugin-5-2.example", "UA-XXXXXXXX-12" },
                };
                return dict;
            }
        }
        public class PropertyClient_QuateLin_Information : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-plugin-2-1.example", "UA-XXXXXXXX-5" },
                    { "www.quatelin-plugin-2-2.example", "UA-XXXXXXXX-6" },
                };
                return dict;
            }
        }
        public class PropertyClient_QuateLin_Monitor : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.quatelin-plugin-5-1.example", "UA-XXXXXXXX-11" },
                    { "www.quatelin-plugin-5-2.example", "UA-XXXXXXXX-12" },
                };
                return dict;
            }
        }

        /// <summary>
        /// The ACC tables follow the same layout as the QuateLin ones, but the ACC Control_Panel
        /// entry uses the plugin-2 pair where the QuateLin one uses plugin-1.
        /// </summary>
        public class PropertyClient_ACC_MainUI : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-general-1-1.example", "UA-YYYYYYYY-1" },
                    { "www.acc-general-1-2.example", "UA-YYYYYYYY-2" },
                };
                return dict;
            }
        }
        public class PropertyClient_ACC_Tab : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-general-1-1.example", "UA-YYYYYYYY-1" },
                    { "www.acc-general-1-2.example", "UA-YYYYYYYY-2" },
                };
                return dict;
            }
        }
        public class PropertyClient_ACC_My_System : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-plugin-1-1.example", "UA-YYYYYYYY-3" },
                    { "www.acc-plugin-1-2.example", "UA-YYYYYYYY-4" },
                };
                return dict;
            }
        }
        public class PropertyClient_ACC_Health_Monitor : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-plugin-5-1.example", "UA-YYYYYYYY-11" },
                    { "www.acc-plugin-5-2.example", "UA-YYYYYYYY-12" },
                };
                return dict;
            }
        }
        public class PropertyClient_ACC_Tuneup : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-plugin-3-1.example", "UA-YYYYYYYY-7" },
                    { "www.acc-plugin-3-2.example", "UA-YYYYYYYY-8" },
                };
                return dict;
            }
        }
        public class PropertyClient_ACC_Recovery_Management : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-plugin-4-1.example", "UA-YYYYYYYY-9" },
                    { "www.acc-plugin-4-2.example", "UA-YYYYYYYY-10" },
                };
                return dict;
            }
        }
        public class PropertyClient_ACC_Software_Assembler : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-plugin-3-1.example", "UA-YYYYYYYY-7" },
                    { "www.acc-plugin-3-2.example", "UA-YYYYYYYY-8" },
                };
                return dict;
            }
        }
        public class PropertyClient_ACC_AOM_Agent : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-plugin-2-1.example", "UA-YYYYYYYY-5" },
                    { "www.acc-plugin-2-2.example", "UA-YYYYYYYY-6" },
                };
                return dict;
            }
        }
        public class PropertyClient_ACC_Update : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-plugin-2-1.example", "UA-YYYYYYYY-5" },
                    { "www.acc-plugin-2-2.example", "UA-YYYYYYYY-6" },
                };
                return dict;
            }
        }
        public class PropertyClient_ACC_Control_Panel : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-plugin-2-1.example", "UA-YYYYYYYY-5" },
                    { "www.acc-plugin-2-2.example", "UA-YYYYYYYY-6" },
                };
                return dict;
            }
        }
        public class PropertyClient_ACC_Support : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-plugin-4-1.example", "UA-YYYYYYYY-9" },
                    { "www.acc-plugin-4-2.example", "UA-YYYYYYYY-10" },
                };
                return dict;
            }
        }
        public class PropertyClient_ACC_Checkup : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-plugin-1-1.example", "UA-YYYYYYYY-3" },
                    { "www.acc-plugin-1-2.example", "UA-YYYYYYYY-4" },
                };
                return dict;
            }
        }
        public class PropertyClient_ACC_Notification : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-plugin-5-1.example", "UA-YYYYYYYY-11" },
                    { "www.acc-plugin-5-2.example", "UA-YYYYYYYY-12" },
                };
                return dict;
            }
        }
        public class PropertyClient_ACC_Setting : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-plugin-5-1.example", "UA-YYYYYYYY-11" },
                    { "www.acc-plugin-5-2.example", "UA-YYYYYYYY-12" },
                };
                return dict;
            }
        }
        public class PropertyClient_ACC_Information : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-plugin-2-1.example", "UA-YYYYYYYY-5" },
                    { "www.acc-plugin-2-2.example", "UA-YYYYYYYY-6" },
                };
                return dict;
            }
        }
        public class PropertyClient_ACC_Monitor : PropertyClientGeneral
        {
            public override Dictionary<string, string> getPropertyDict()
            {
                var dict = new Dictionary<string, string>
                {
                    { "www.acc-plugin-5-1.example", "UA-YYYYYYYY-11" },
                    { "www.acc-plugin-5-2.example", "UA-YYYYYYYY-12" },
                };
                return dict;
            }
        }
        #endregion

        #region Struct Member
        /// <summary>
        /// One event as the send path sees it. appName is filled by every overload but SendRequest
        /// never reads it, so only the key, action name, action value and user text reach the
        /// request.
        /// </summary>
        public struct GAData
        {
            public GADefine.AppName appName;
            public GADefine.KeyName keyName;
            public GADefine.ActionName actionName;
            public GADefine.ActionValue actionValue;
            /// <summary>
            /// Must not be null when SendRequest runs, since ToString is called on it outside any
            /// try block.
            /// </summary>
            public string userDefine;
        }

        /// <summary>
        /// Contract CreateGAClient returns; callers load a property table with UpdateProperty and
        /// then report events through whichever SendData overload fits.
        /// </summary>
        public interface IGA
        {
            void UpdateProperty(Dictionary<string, string> p);
            bool SendData(GADefine.ActionName actionName, GADefine.ActionValue actionValue, bool isMainUI);
            bool SendData(GADefine.ActionName pluginName, GADefine.ActionValue tabName);
            /// <summary>
            /// Both this overload and the two-argument one accept two arguments; C# binds
            /// two-argument calls to the other overload, so this one is used only when details is
            /// passed.
            /// </summary>
            bool SendData(GADefine.ActionName tabName, GADefine.ActionValue clickAction, string details = null);
        }

        /// <summary>
        /// Contract for the host/account chooser: SetProperty makes the choice, GetProperty returns
        /// it as a single entry.
        /// </summary>
        public interface IProperty
        {
            bool SetProperty();
            Dictionary<string, string> GetProperty();
        }
        #endregion

        /// <summary>
        /// Shared by every client in the process; the first call of the three-parameter SendData
        /// with a bool clears it, after which no first-launch check runs again until restart.
        /// </summary>
        public static bool _bNeedToCheckFirstLaunch = true;
    }
}
