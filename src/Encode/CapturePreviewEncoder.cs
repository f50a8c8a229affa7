/*
 * Sets up a capture handler for previewing one video device. The constructor initializes COM and
 * the handler and selects the device whose name matches exactly. Dispose shuts the handler down
 * and uninitializes COM. If setup fails, the constructor disposes before rethrowing, so a
 * half-initialized handler is not left behind.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using TalviTec.MediaDEPO.Author.DafConvert.MediaFoundation.Common;

namespace TalviTec.MediaDEPO.Author.Encode
{
    /// <summary>
    /// 取り込みプレビューのクラス
    /// </summary>
    public class CapturePreviewEncoder : IDisposable
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="videoDeviceName"></param>
        public CapturePreviewEncoder(string videoDeviceName, Form previewForm)
        {
            try
            {
                // COMライブラリと、ビデオキャプチャデバイスを初期化します。
                Initialize(videoDeviceName, previewForm);
            }
            catch
            {
                //落ちた場合は一度dispose()を呼ぶ
                this.Dispose();
                throw;
            }
        }
        /// <summary>
        /// デストラクタ
        /// </summary>
        public void Dispose()
        {
            CaptureHandler.Shutdown();
            CaptureHandler.CoUninitialize();
        }
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="videoDeviceName">デバイスの名称</param>
        /// <param name="previewForm">プレビューフォーム</param>
        private void Initialize(string videoDeviceName, Form previewForm)
        {
            // COM is initialized first, then the handler, before any device is looked up or set.
            CaptureHandler.CoInitialize(IntPtr.Zero);
            CaptureHandler.Init();

            List<Device> videoList = DeviceHandler.GetCaptureDeviceList(DeviceType.Video);
            string[] videoSourceList = new string[videoList.Count];
            foreach (Device device in videoList)
            {
                videoSourceList[videoList.IndexOf(device)] = device.szDeviceName;
            }
            for (int i = 0; i < videoList.Count; i++)
            {
                // Matching here is ordinal and case-sensitive, unlike the encoders. With no match,
                // no device is set and no exception is raised.
                if (videoList[i].szDeviceName.Equals(videoDeviceName))
                {
                    DeviceHandler.SetDevice(videoList[i]);
                    break;
                }
            }
        }
    }
}
