namespace Calbelia.Pen.Document
{
	public class DocumentConst
	{
		/// <summary>
		/// Kinds of paper areas; the lower-case name is the type an area has in a document
		/// </summary>
		public enum AreaTypeEnum
		{
			COPY,
			DONE
		}
	}

	public class RuleConst
	{
		public enum ActivityEnum
		{
			NORMAL,
			TRAINING,
			POSTIT
		}

		/// <summary>
		/// First argument of ProAction: process the documents that follow the action
		/// </summary>
		public const int ProcessActionMode = 1;

		/// <summary>
		/// Second argument of ProAction: what to do with the documents
		/// </summary>
		public enum ActionEnum
		{
			OpenPenDocumentAsFlow = 1
		}
	}
}
