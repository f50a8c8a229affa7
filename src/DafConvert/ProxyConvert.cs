/*
 * Runs each conversion call on a RealConvert created in a separate application domain that copies
 * the current domain's setup. Because RealConvert derives from MarshalByRefObject, the unwrapped
 * object is a proxy, so every call crosses into that domain and arguments must be serializable or
 * marshal by reference. Dispose unloads the domain, after which calls through the proxy fail.
 */
using System;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.DafConvert
{
    /// <summary>
    /// DAFの作成を呼び出し元から切り離して行います。RealConvert を専用のアプリケーションドメインで実行し、
    /// Dispose でそのドメインをアンロードします。
    /// </summary>
    public class ProxyConvert : IDafConvert
    {
        private AppDomain _domain;
        private RealConvert _convert;

        public ProxyConvert()
        {
            _domain = AppDomain.CreateDomain("DafConvert", null, AppDomain.CurrentDomain.SetupInformation);
            _convert = (RealConvert)_domain.CreateInstanceAndUnwrap(typeof(RealConvert).Assembly.FullName, typeof(RealConvert).FullName);
        }

        public event EventHandler<EventArgs> ProgressEvent;

        public void CreateDafFromProject(string dafFilePath, string workFolder, ConvertParameter convertParameter, string projectFilePath)
        {
            _convert.CreateDafFromProject(dafFilePath, workFolder, convertParameter, projectFilePath);
        }

        public void CreateDafFromVideo(string dafFilePath, string workFolder, ConvertParameter convertParameter, string videoFilePath, MetaDataItem metaData)
        {
            _convert.CreateDafFromVideo(dafFilePath, workFolder, convertParameter, videoFilePath, metaData);
        }

        public void Abort()
        {
            _convert.Abort();
        }

        public void Dispose()
        {
            if (_domain != null)
            {
                AppDomain.Unload(_domain);
                // Clearing the field makes a second Dispose do nothing.
                _domain = null;
            }
        }
    }
}
