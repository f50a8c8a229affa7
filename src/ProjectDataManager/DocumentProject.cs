/*
 * Models a document project with two sub data managers, document data and metadata, and keeps the
 * base project's DAF-creatable flag in step with them. Updates to metadata items and completed
 * source-file imports each re-run CheckDafCreatable, and so does Load once the base load is done.
 * The flag is true only when the metadata title is non-empty and at least one source file exists.
 */
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	public class DocumentProject : Project, IDocumentProject, IMetaDataProject
	{
		#region implements abstract method
		protected override IDataManagerBase[] GetSubDataManagers()
		{
			// The order of this array fixes the indices that DocumentData (0) and MetaData (1)
			// cast from subDataManagers, so reordering it breaks both properties.
			return new IDataManagerBase[]{new DocumentData(), new MetaData()};
		}

		protected override void HookSubDataManagersEvent()
		{
			base.HookSubDataManagersEvent();

			// Both handlers only re-run CheckDafCreatable, so the flag follows title edits and
			// finished imports without callers asking for it.
			MetaData.MetaDataItemUpdated += new MetaDataItemUpdatedEventHandler(this.MetaDataItem_Updated);
			DocumentData.ImportSourceFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(this.DocumentData_ImportSourceFileCompleted);
		}

		protected override void CheckDafCreatable()
		{
			// Both conditions must hold: a title of "Intro" with zero source files still sets
			// false.
			if(MetaTitleExists() && DocumentExists())
				SetDafCreatable(true);
			else
				SetDafCreatable(false);
		}

		protected bool MetaTitleExists()
        {
			MetaDataItem item = MetaData.MetaDataItem;

			// A null or empty title counts as missing, but a title of only spaces counts as
			// present, because the length is checked without trimming.
			if (item.Title != null && 0 < item.Title.Length){
				return true;
			}

			return false;
        }

		protected bool DocumentExists()
		{
			if(DocumentData.SourceFileCount > 0)
				return true;
			else
				return false;
		}

		#endregion

		#region event handler
		protected void MetaDataItem_Updated(object sender, MetaDataItemUpdatedEventArgs e)
		{
			CheckDafCreatable();
		}

		protected void DocumentData_ImportSourceFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			CheckDafCreatable();
		}
		#endregion

		#region IDocumentProject インターフェイスの実装
		//
		//IDocumentProject インターフェイスの実装
		//
		public IDocumentData DocumentData
		{
			get
			{
				return (IDocumentData)subDataManagers[0];
			}
		}
		#endregion


		#region IMetaDataProject インターフェイスの実装
		//
		//IMetaDataProject インターフェイスの実装
		//
		public IMetaData MetaData
		{
			get
			{
				return (IMetaData)subDataManagers[1];
			}
		}
		#endregion

		#region HAS-A override
		public override void Load(string projectPath)
		{
			base.Load (projectPath);
			// Recomputed after the base load, so the flag reflects the title and source files that
			// were just loaded.
			CheckDafCreatable();
		}
		#endregion

	}
}
