/*
 * Lists the names of the video and audio capture devices that DeviceHandler reports, as string
 * arrays in the handler's order. Dispose holds no resources and does nothing.
 */
using System;
using System.Collections.Generic;
using TalviTec.MediaDEPO.Author.DafConvert.MediaFoundation.Common;

namespace TalviTec.MediaDEPO.Author.Encode
{
    /// <summary>
    /// Video/Audioのデバイス一覧を取得するクラス
    /// </summary>
    public class CaptureDeviceViewer : ICaptureDeviceViewer, IDisposable
    {
        /// <summary>
        /// ビデオデバイス（録画デバイス）リストの使用
        /// </summary>
        /// <returns></returns>
        public string[] GetVideoDeviceList()
        {
            return GetDeviceList(DeviceType.Video);
        }
        /// <summary>
        /// オーディオデバイス（録音デバイス）
        /// </summary>
        /// <returns></returns>
        public string[] GetAudioDeviceList()
        {
            return GetDeviceList(DeviceType.Audio);
        }
        /// <summary>
        /// デストラクタ
        /// </summary>
        public void Dispose()
        {
        }
        /// <summary>
        /// デバイスリストを取得する
        /// </summary>
        /// <param name="type">型</param>
        /// <returns>デバイスリスト</returns>
        private string[] GetDeviceList(DeviceType type)
        {
            List<Device> deviceList = DeviceHandler.GetCaptureDeviceList(type);
            // The array has one slot per device, so an empty device list gives an empty array.
            string[] str = new string[deviceList.Count];

            foreach (Device device in deviceList)
            {
                // Each name is stored at its device's position in the list, which keeps the
                // handler's order.
                str[deviceList.IndexOf(device)] = device.szDeviceName;
            }
            return str;
        }
    }
}
