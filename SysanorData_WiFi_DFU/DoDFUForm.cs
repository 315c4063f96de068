/*
 * Lets a user choose an XML update file, checks its XML signature, reads the target VID, PID and
 * base64 firmware from it, and sends that firmware to every matching HID device. LoadUpdate fills
 * _firmware and _loggers, and DoUpdate later reads them on a background thread. The Update button
 * is enabled only when a load finds at least one device. DoUpdate sends every change it makes to a
 * control through InvokeIfRequired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using HidSharp;
using SimpleLogger;

namespace SysanorData_WiFi_DFU
{
    public partial class DoDFUForm : Form
    {
        /// <summary>
        /// A new form starts with an empty list, so calling DoUpdate before any successful load
        /// sends nothing and reports "Update complete".
        /// </summary>
        List<HidDFUDevice> _loggers = new List<HidDFUDevice>();
        byte[] _firmware;

        public DoDFUForm()
        {
            InitializeComponent();
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Update files (*.xml)|*.xml";

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    LoadUpdate(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Loads a signed update file from HexToDFUHelper and finds the loggers it is meant for.
        /// </summary>
        internal void LoadUpdate(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);

            // The key is taken from the certificate that HexToDFUHelper puts in the KeyInfo.
            SignedXml signedXml = new SignedXml(doc);
            XmlNodeList signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);

            // Only the first Signature element in the XmlDsig namespace is checked; any others are
            // ignored.
            if (signatures.Count > 0)
            {
                signedXml.LoadXml((XmlElement)signatures[0]);
            }

            // A missing signature and a failed check are handled the same way. The early return
            // leaves _firmware, _loggers and the Update button as they were.
            if (signatures.Count == 0 || !signedXml.CheckSignature())
            {
                labelStatus.Text = "The update file is not signed or has been changed";
                Logger.Error(labelStatus.Text + ": " + path);
                return;
            }

            string revision = doc.SelectSingleNode("Update/Header/Revision").InnerText;
            // VID and PID are parsed as hex text, so "0483" gives 1155 and "a270" gives 41584. A
            // missing node throws NullReferenceException, and text that is not hex throws
            // FormatException.
            int vid = Convert.ToInt32(doc.SelectSingleNode("Update/Header/Device/VID").InnerText, 16);
            int pid = Convert.ToInt32(doc.SelectSingleNode("Update/Header/Device/PID").InnerText, 16);

            // the firmware is the whole .dfu file
            _firmware = Convert.FromBase64String(doc.SelectSingleNode("Update/Firmware").InnerText);
            // Only devices on DeviceList.Local with exactly this VID and PID are kept; the count
            // may be zero.
            _loggers = DeviceList.Local.GetHidDevices(vid, pid).Select(device => new HidDFUDevice(device)).ToList();

            labelStatus.Text = "Firmware v" + revision + ": " + _loggers.Count + " logger(s) connected";
            Logger.Info(labelStatus.Text);
            buttonUpdate.Enabled = _loggers.Count > 0;
        }

        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            // Both buttons stay disabled until DoUpdate ends, so no second load or update can
            // start during a download.
            buttonOpen.Enabled = false;
            buttonUpdate.Enabled = false;

            // IsBackground lets the process exit even while a download is still running.
            new Thread(DoUpdate) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Downloads the firmware to each logger in turn; runs on a worker thread.
        /// </summary>
        internal void DoUpdate()
        {
            string status = "Update complete";

            try
            {
                // Loggers are updated one after another. The first exception ends the loop, so
                // later loggers are left untouched.
                for (int i = 0; i < _loggers.Count; i++)
                {
                    string text = "Updating logger " + (i + 1) + " of " + _loggers.Count;

                    Logger.Info(text);
                    this.InvokeIfRequired(() => labelStatus.Text = text);

                    // percent goes straight into progressBar.Value. That bar keeps the default 0
                    // to 100 range, so a value outside it throws.
                    _loggers[i].Download(_firmware, percent => this.InvokeIfRequired(() => progressBar.Value = percent));

                    Logger.Info("Logger " + (i + 1) + " of " + _loggers.Count + " updated");
                }
            }
            catch (Exception ex)
            {
                status = "Update failed: " + ex.Message;
                Logger.Error(status);
            }

            // Runs on success and on failure, so the buttons are always enabled again.
            this.InvokeIfRequired(() =>
            {
                labelStatus.Text = status;
                buttonOpen.Enabled = true;
                buttonUpdate.Enabled = true;
            });
        }
    }
}
