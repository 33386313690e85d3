/*
 * Sends queued request data to the server in the background. start creates a threading timer that
 * ticks every 500 ms, and TimerTask uses an interlocked flag so only one tick works at a time. A
 * tick does nothing when no request data is queued and waits 2 s when 1200 or more results are
 * queued. Otherwise requestHandler may show a one-time modal message, then posts the queued data
 * with up to three attempts, drops the reply if stopCurentRequest was called meanwhile, strips a
 * leading size line from large replies, and hands the bytes to FunctionResultPack. Finally it
 * records error results for the backup formulas and clears the backup.
 */
using System.Collections.Generic;
using System.Threading;
using System;
using System.Xml;
using ExcelAddIn.Utils;
using System.Web;
using MIMICShared;
using ExcelAddIn.FormulaData;
using System.Linq;
using ExcelAddIn.UI;

namespace ExcelAddIn.RequestManagement
{
    public class RequestTask
    {
        /// <summary>
        /// Threshold used by removeHeader: only replies at least this long, plus the digit count of
        /// the number, are checked for a leading size line.
        /// </summary>
        static readonly int chunkedSize = 0x1FF8;
        class TimerCounter
        {
            public int counter;
        }
        static readonly TimerCounter counter = new TimerCounter();
        /// <summary>
        /// Held in a static field so the delegate passed to the timer stays referenced.
        /// </summary>
        static readonly TimerCallback timerDelegate = new TimerCallback(TimerTask);
        /// <summary>
        /// Not cleared by end, so after end a later start returns without creating a new timer.
        /// </summary>
        static bool _started = false;
        static int inProgress = 0;
        static Timer timer = null;
        /// <summary>
        /// Set by stopCurentRequest; cleared at the start of each requestHandler run and checked
        /// once the post returns.
        /// </summary>
        static bool discardCurentRequest = false;
        /// <summary>
        /// Set while parsing home data to the module id of the last matching entry;
        /// popUpModalMessage looks this id up.
        /// </summary>
        static string modelId = "";

        public static void start()
        {
            if (_started)
            {
                return;
            }

            // Due time 0 makes the first tick run at once; later ticks follow every 500 ms.
            timer = new Timer(timerDelegate, counter, 0, 500);
            _started = true;
        }

        public static void end()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Looks for a CRLF starting within the first 12 bytes and returns only the bytes after it.
        /// If the CRLF starts at index 4, the copy begins at index 6 and is Length-6 bytes long.
        /// </summary>
        private static byte[] removeHeader(byte[] bt)
        {
            // Shorter replies are returned untouched, without any search.
            if (bt.Length < chunkedSize + chunkedSize.ToString().Length)
            {
                return bt;
            }

            int i = -1;
            // We don't know how much data is here, so need to simply go byte by byte and look for "\r\n".
            for (int j = 0; j < bt.Length - 1; j++)
            {
                if (bt[j] == '\r' && bt[j + 1] == '\n')
                {
                    i = j;
                    break;
                }

                // The check runs after the CRLF test, so indices 0 through 11 are examined before
                // giving up.
                if (j > 10)
                {
                    break;
                }
            }

            if (i != -1)
            {
                // Length excludes everything up to and including the two CRLF bytes.
                byte[] g = new byte[bt.Length - i - 2];
                Buffer.BlockCopy(bt, i + 2, g, 0, g.Length);
                return g;
            }

            return bt;
        }

        static readonly int MAX_RESULTS = 1200;

        /// <summary>
        /// Only sets the flag; requestHandler reads it when the current post returns and then skips
        /// parsing.
        /// </summary>
        public static void stopCurentRequest()
        {
            discardCurentRequest = true;
        }

        /// <summary>
        /// Collects "c" children of every ModalMessage element whose m attribute is home.excelapi,
        /// ignoring case. Their i attributes are joined per mid: children i="7" and i="9" with the
        /// same mid give "7,9". A missing attribute or bad XML is caught and logged, and null is
        /// returned.
        /// </summary>
        private static Dictionary<string, string> parseHomeData(string res)
        {
            if (string.IsNullOrEmpty(res))
            {
                return null;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(res);
                XmlNodeList addNodeList = doc.SelectNodes("//ModalMessage");

                Dictionary<string, string> messageIdMap = new Dictionary<string, string>();
                for (int i = 0; i < addNodeList.Count; i++)
                {
                    XmlNodeList children = ((XmlElement)addNodeList.Item(i)).SelectNodes("c");

                    // Scoped to one ModalMessage element; a later element with the same mid
                    // overwrites the earlier joined value instead of adding to it.
                    List<string> toolTips = new List<string>();
                    for (int j = 0; j < children.Count; j++)
                    {
                        XmlElement child = (XmlElement)children.Item(j);
                        var m = child.Attributes["m"].Value;
                        if (m != null && m.Equals("home.excelapi", StringComparison.CurrentCultureIgnoreCase))
                        {
                            string messageId = child.Attributes["i"].Value;
                            string moduleId = child.Attributes["mid"].Value;
                            modelId = moduleId;
                            toolTips.Add(messageId);
                            if (messageIdMap.ContainsKey(moduleId))
                            {
                                messageIdMap[moduleId] = string.Join(",", toolTips);
                            }
                            else
                            {
                                messageIdMap.Add(moduleId, string.Join(",", toolTips));
                            }
                        }
                    }
                }

                return messageIdMap;
            }
            catch (Exception)
            {
                Helper.LogError("[parseHomeData] failed: \n" + res);
            }

            return null;
        }

        private static Dictionary<string, string> getMessageIds()
        {
            string res = HttpUtils.GetWithCookieSync(XMLSetting.getHomeData(), ClientAttribution.GetCookieMap(), ClientAttribution.GetToken(), HttpUtils.ShortTimeout_120s);
            // Set before parsing, so the message is tried only once, even if the request or
            // parsing fails.
            ClientAttribution.popupedMessage = true;
            return parseHomeData(res);
        }

        private static void popUpModalMessage()
        {
            Dictionary<string, string> messageIdMap = getMessageIds();
            // Returns without a dialog unless parsing produced an entry for the last matched
            // module id.
            if (messageIdMap == null || !messageIdMap.ContainsKey(modelId) || string.IsNullOrEmpty(modelId))
            {
                return;
            }

            // The joined id list is URL-encoded because it holds commas; the module id is appended
            // as is.
            string url = XMLSetting.getModalMessage() + "?messageIds=" + HttpUtility.UrlEncode(messageIdMap[modelId]) + "&moduleId=" + modelId + "&ProductCode=EPI";
            HtmlDialogUtils.showModalMessageDialog(url);
        }

        private static void requestHandler()
        {
            // Clearing here means a stop that arrives during sendRequest below discards this
            // reply, while one that arrived earlier has already been cleared.
            discardCurentRequest = false;

            if (!ClientAttribution.popupedMessage)
            {
                popUpModalMessage();
            }

            byte[] res = sendRequest();

            // A discarded reply skips parsing and error recording, and the backup formulas are
            // left in place.
            if (discardCurentRequest)
            {
                Helper.LogDebug("Current request is discarded!");
                return;
            }

            // A null or empty reply counts as a server error; it is still passed below so the
            // backup formulas get error results.
            bool serverError = res == null || res.Length == 0;

            if (serverError)
            {
                Helper.LogError("Server response is null!");
            }
            else
            {
                res = removeHeader(res);
                if (!FunctionResultPack.parseAndSave(res))
                {
                    Helper.LogError("Error occured while query result!");
                }
            }

            // Runs in both the success and error cases, with serverError telling the pack which
            // case applies.
            FunctionResultPack.addErrorFormulaResult(PlatformParamPack.getBackupFormulas(), serverError);

            PlatformParamPack.clearBackupData();
        }

        /// <summary>
        /// Returns null without posting when no post data can be generated; otherwise it returns
        /// the last reply, which is null or empty only if all three attempts failed.
        /// </summary>
        private static byte[] sendRequest()
        {
            Helper.LogDebug("SendRequest begin...");
            DateTime start = DateTime.Now;
            byte[] data = null;
            int iRetrys = 0;
            do
            {
                if (iRetrys > 0)
                {
                    // Queued data is consumed by generating post data, so each retry first
                    // restores it.
                    PlatformParamPack.recoverData();
                }
                byte[] postData = PlatformParamPack.generatePostData();
                if (postData == null || postData.Length == 0)
                {
                    data = null;
                    break;
                }
                // Each attempt waits up to 600000 ms for a reply.
                data = HttpUtils.PostSync(XMLSetting.getServer(), postData, ClientAttribution.GetCookieMap(), ClientAttribution.GetToken(), "application/octet-stream", 600000);
                iRetrys++;
            } while (iRetrys < 3 && (data == null || data.Length == 0));
            TimeSpan span = DateTime.Now - start;
            Helper.LogInfo(string.Format("SendRequest(#:{1}) end... elapse time {0}", span.TotalMilliseconds, PlatformParamPack.ProcessSize));
            return data;
        }

        static void TimerTask(object state)
        {
            // Sets the flag only if it was 0; a tick that finds it already 1 does nothing.
            if (Interlocked.CompareExchange(ref inProgress, 1, 0) == 0)
            {
                try
                {
                    if (PlatformParamPack.count() <= 0)
                    {
                        return;
                    }

                    // Waiting here keeps the flag held, so ticks during the 2 s pause return at
                    // once and no new request is sent until results drain below 1200.
                    if (FunctionResultPositions.resultQueueCount() >= MAX_RESULTS)
                    {
                        Thread.Sleep(2000);
                        return;
                    }

                    requestHandler();
                }
                finally
                {
                    // In finally, so an exception or an early return still frees the next tick.
                    inProgress = 0;
                }
            }
        }
    }
}
