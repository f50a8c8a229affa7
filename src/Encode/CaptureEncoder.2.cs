using System;
using System.IO;

namespace TalviTec.MediaDEPO.Author.Encode
{
	/// <summary>
	/// エンコーダの状態
	/// </summary>
	public enum EncoderState
	{
		/// <summary>開始中</summary>
		Starting = 0,
		/// <summary>実行中</summary>
		Running = 1,
		/// <summary>一時停止中</summary>
		Pausing = 2,
		/// <summary>一時停止</summary>
		Paused = 3,
		/// <summary>停止中</summary>
		Stopping = 4,
		/// <summary>停止</summary>
		Stopped = 5,
		/// <summary>前処理終了</summary>
		EndPreProcess = 6,
	}

	/// <summary>
	/// キャプチャデバイス一覧を取得するインターフェイスです
	/// </summary>
	public interface ICaptureDeviceViewer : IDisposable
	{
		/// <summary>
		/// ビデオデバイス一覧を取得する
		/// </summary>
		/// <returns>ビデオデバイス名の一覧</returns>
		string[] GetVideoDeviceList();

		/// <summary>
		/// オーディオデバイス一覧を取得する
		/// </summary>
		/// <returns>オーディオデバイス名の一覧</returns>
		string[] GetAudioDeviceList();
	}

	/// <summary>
	/// キャプチャエンコーダのインターフェイスです
	/// </summary>
	public interface ICaptureEncoder : IDisposable
	{
		/// <summary>
		/// エンコーダの状態を取得する
		/// </summary>
		EncoderState EncoderState { get; }

		/// <summary>
		/// メディアの数を取得する
		/// </summary>
		long GetMediaCount { get; }

		/// <summary>
		/// エンコードを開始する
		/// </summary>
		void Start();

		/// <summary>
		/// エンコードを停止する
		/// </summary>
		void Stop();

		/// <summary>
		/// ファイルを結合する
		/// </summary>
		void FileMarge();

		/// <summary>
		/// エンコードを一時停止する
		/// </summary>
		void Pause();

		/// <summary>
		/// エンコーダの状態が変更された時に発生するイベント
		/// </summary>
		event EventHandler EncoderStateChanged;

		/// <summary>
		/// エラー発生時に発生するイベント
		/// </summary>
		event ErrorEventHandler Error;
	}
}
