/*
 * Abstract base for project data managers that each keep one XML file inside a project folder. A
 * subclass sets xmlLowerPath and option in its constructor. Load reads the file at that path as
 * Unicode, checks that it parses, hands the text to option.Parse and then calls the PostLoad hook.
 * Save requires a prior Load, calls PreSave and writes option.ToXml() back to the same path. The
 * dirty state is an int swapped with Interlocked, so IsDirtyPropertyChanged fires only when the
 * value actually changes.
 */
using System;
using System.Text;
using System.Threading;
using System.IO;
using TalviTec.MediaDEPO.Server;
using System.Xml;
using TalviTec.MediaDEPO.Framework;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
		/// <summary>
		///     プロジェクトデータ管理クラスの抽象基底クラスです。
		/// </summary>
		public abstract class DataManagerBase : IDataManagerBase
		{
				#region メンバー

				protected bool fileExists;
				/// <summary>
				/// 0 means clean and 1 means dirty; it is an int so that Interlocked.Exchange can
				/// swap it atomically.
				/// </summary>
				protected int isDirty;
				/// <summary>
				/// Starts as null, but Load and Save both dereference it, so a subclass must assign
				/// it before either runs.
				/// </summary>
				protected IXmlString option;
				protected string projectPath;
				/// <summary>
				/// Relative location of the XML file under the project folder; Path.Combine in Load
				/// and Save needs a subclass to set it.
				/// </summary>
				protected string xmlLowerPath;

				#endregion

				/// <summary>
				///     新しいインスタンスを初期化します。
				/// </summary>
				public DataManagerBase()
				{
						this.xmlLowerPath = null;
						this.option = null;
						this.fileExists = false;
						this.projectPath = null;
						this.isDirty = 0;
				}

				#region パブリックメソッド

				/// <summary>
				///     注釈付きメディアを読み込みます。
				/// </summary>
				/// <param name="projectPath">プロジェクトパス</param>
				public virtual void Load(string projectPath)
				{
						string xmlPath = Path.Combine(projectPath, this.xmlLowerPath);
						// A missing file is not an error. The project path is still recorded so
						// that Save can later create the file, fileExists stays false, PostLoad is
						// not called and the dirty flag is left as it was.
						if (!File.Exists(xmlPath))
						{
								this.fileExists = false;
								this.projectPath = projectPath;
						}
						else
						{
								string xml = null;
								try
								{
										using (StreamReader reader = new StreamReader(xmlPath, Encoding.Unicode))
										{
												xml = reader.ReadToEnd();
												reader.Close();
										}
								}
								catch (Exception exception)
								{
										// A read failure becomes MdSystemException, while a parse
										// failure below becomes MdApplicationException, so callers
										// can tell an I/O problem from bad content.
										throw new MdSystemException(AuthorMiddleRsc.MSG_EX_LOAD_XML_FAIL + exception.Message, exception);
								}
								try
								{
										XmlDocument document = new XmlDocument();
										// With no resolver, XmlDocument does not fetch external
										// DTDs or entities while loading.
										document.XmlResolver = null;
										// This document only confirms that the text is well-formed
										// XML; the data itself comes from option.Parse on the same
										// string.
										document.LoadXml(xml);
										this.option.Parse(xml);
								}
								catch (Exception exception)
								{
										throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_LOAD_XML_FAIL + exception.Message, exception);
								}
								// These are set only after reading and parsing both succeed, so a
								// failed load leaves the previous project path and state in place.
								this.projectPath = projectPath;
								this.fileExists = true;
								// The flag is cleared before PostLoad runs, so a subclass hook
								// that calls SetDirty(true) still leaves the data marked dirty.
								this.SetDirty(false);
								this.PostLoad();
						}
				}

				/// <summary>
				///     プロジェクトデータの内容をXML文字列へ変換し、
				///     プロジェクト内の対応するファイルへ保存します。内部データのIsDirtyは
				///     falseへセットされます。
				/// </summary>
				public virtual void Save()
				{
						// Only Load sets projectPath, on either of its branches, so this rejects a
						// save made before any project was opened.
						if (this.projectPath == null)
						{
								throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_METHOD_CALL_DISABLE_BEFORE_PROJECT_LOAD);
						}
						string xmlPath = Path.Combine(this.projectPath, this.xmlLowerPath);
						// PreSave runs before ToXml so a subclass can first copy its working data
						// back into option, as DocumentData does with its source list.
						this.PreSave();
						string xml = this.option.ToXml();
						try
						{
								// Creating a missing folder lets the first save of a project whose
								// file did not yet exist succeed.
								if (!Directory.Exists(Path.GetDirectoryName(xmlPath)))
								{
										Directory.CreateDirectory(Path.GetDirectoryName(xmlPath));
								}
								using (StreamWriter writer = new StreamWriter(xmlPath, false, Encoding.Unicode))
								{
										writer.Write(xml);
										writer.Close();
								}
								this.fileExists = true;
						}
						catch (Exception exception)
						{
								throw new MdSystemException(AuthorMiddleRsc.MSG_EX_SAVE_XML_FAIL + exception.Message, exception);
						}
						// Reached only after the write succeeds, so a failed save leaves the data
						// marked dirty.
						this.SetDirty(false);
				}

				#endregion

				#region プロパティ

				/// <summary>
				///     注釈付きメディア情報ファイルが存在しているかどうかを示す値を取得します。
				/// </summary>
				public bool FileExists
				{
						get
						{
								return this.fileExists;
						}
				}

				/// <summary>
				///     内部データが変更されているどうかを示す値を取得します。
				/// </summary>
				public bool IsDirty
				{
						get
						{
								if (this.isDirty == 0)
								{
										return false;
								}
								return true;
						}
				}

				#endregion

				#region IDataManagerBase メンバー

				/// <summary>
				///     内部データのIsDirty属性を、強制的にfalseへセットし、処理を終了します。
				/// </summary>
				public void ClearDirty()
				{
						this.SetDirty(false);
				}

				/// <summary>
				///     オブジェクトが使用していたリソースを解放します。
				/// </summary>
				public virtual void Dispose()
				{
				}

				/// <summary>
				///     IsDirtyプロパティ値が変更された後に発生します。
				/// </summary>
				public event IsDirtyPropertyChangedEventHandler IsDirtyPropertyChanged;

				#endregion

				#region プロテクテッドメソッド

				/// <summary>
				///     プロジェクト読み込み後に呼ばれます。
				///     サブクラスでオーバーライドすることで、プロジェクト読み込み後に行われる処理を追加可能です。
				/// </summary>
				protected virtual void PostLoad()
				{
				}

				/// <summary>
				///     プロジェクト保存前に呼ばれます。
				///     サブクラスでオーバーライドすることで、プロジェクト保存前に行われる処理を追加可能です。
				/// </summary>
				protected virtual void PreSave()
				{
				}

				/// <summary>
				///     内部データのIsDirtyを、指定した値にセットします。
				///     内部データのIsDirtyの値が変化する場合は、IsDirtyPropertyChangedイベントが発生します。
				///     実際にセットする値がfalseの場合、この処理は、アトミックではありません。
				/// </summary>
				/// <param name="isDirty">セットする値</param>
				protected virtual void SetDirty(bool isDirty)
				{
						if (isDirty)
						{
								// Exchange returns the old value, so the event fires only on a
								// change from 0 to 1; marking data dirty that is already dirty
								// raises nothing.
								if (Interlocked.Exchange(ref this.isDirty, 1) == 0)
								{
										this.OnIsDirtyPropertyChanged(isDirty);
										return;
								}
						}
						else if (1 == Interlocked.Exchange(ref this.isDirty, 0))
						{
								// Likewise, clearing the flag raises the event only when the old
								// value was 1.
								this.OnIsDirtyPropertyChanged(isDirty);
						}
				}

				/// <summary>
				///     IsDirtyPropertyChangedイベントを発生させます。
				/// </summary>
				/// <param name="isDirty">新しいIsDirty値</param>
				protected void OnIsDirtyPropertyChanged(bool isDirty)
				{
						// The event field is read once, so a handler removed on another thread cannot
						// leave a null to call.
						IsDirtyPropertyChangedEventHandler handler = this.IsDirtyPropertyChanged;
						if (handler != null)
						{
								handler(this, new IsDirtyPropertyChangedEventArgs(isDirty));
						}
				}

				#endregion
		}
}
