using System.Collections;

namespace Calbelia.Pen.Synchronizer
{
	/// <summary>
	///  abstract class used to build documents depending on anoto documents
	/// </summary>
	public abstract class LBaseWrapper
	{
		protected IEnumerator m_Enumerator;

		public LBaseWrapper()
		{
			m_Enumerator = null;
		}

		/// <summary>
		///  anoto data puted in target format
		/// </summary>
		/// <param name="PenDoc">target document</param>
		virtual public long FillPenDocument(ref object PenDoc)
		{
			// The wrapper's own data is pushed before any children, and its return value is
			// ignored.
			PushDataInPenDocument(ref PenDoc);
			
			// A wrapper that leaves m_Enumerator null has no children, so CreateChildWrapper is
			// never called for it.
			if (m_Enumerator == null)
				return 0;

			object		Childe = GetChildDocument( PenDoc );

			// processing of sub objects
			while (m_Enumerator.MoveNext())
			{
				// One child wrapper is made per enumerator step, and all children get the same
				// document from GetChildDocument.
				LBaseWrapper wrapper = (LBaseWrapper)CreateChildWrapper();
				wrapper.FillPenDocument( ref Childe );
			}

			return 0;

		}

		/// <summary>
		/// impelmentation of save
		/// </summary>
		abstract protected long PushDataInPenDocument(ref object PenDocument);

		/// <summary>
		/// creates childe to process
		/// </summary>
		abstract protected object CreateChildWrapper();

		/// <summary>
		/// retrieve childe document when necessary
		/// </summary>
		protected virtual object GetChildDocument( object PenDoc ) 
		{
			return PenDoc;
		}

	
	}
}
