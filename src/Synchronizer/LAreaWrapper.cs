/*
 * Copies one pen-captured page area into an LDocument. It registers the area's rectangle, type and
 * custom attributes on the document's paper. It then writes the strokes to the first layer through
 * an AreaWriter and updates the area's last time and the document's creation date. When m_noPad is
 * set and the type is "drawing", the area takes its strokes' bounding box and each point is
 * shifted so that box starts at the origin.
 */
using System;
using System.Collections;

using AnotoStorage;
using LplsLib;
using Calbelia.Pen.Document;
using Calbelia.Pen.Utils;


namespace Calbelia.Pen.Synchronizer
{
	/// <summary>
	/// Summary description for LAreaWrapper.
	/// </summary>
	public class LAreaWrapper : LBaseWrapper
	{
		protected IPageArea				m_Area;
		protected bool				m_noPad;
		/// <summary>
		/// Offsets added to each point; PushDataInPenDocument sets them before the stroke loop
		/// reads them.
		/// </summary>
		protected Single			m_xShift = 0;
		protected Single			m_yShift = 0;

		public LAreaWrapper(IPageArea Area, bool NoPad)
		{
			m_Area = Area;
			m_noPad = NoPad;
		}


		override protected object CreateChildWrapper()
		{
			return 0;
		}


		override protected long PushDataInPenDocument(ref object PenDocObj)
		{
			LDocument		PenDoc = (LDocument) PenDocObj;

			// Areas with an empty type are skipped entirely, so nothing is added to the paper.
			if (m_Area.type == "")
				return 0;

			if (m_noPad && m_Area.type == "drawing")
			{			
				PenDoc.Paper.Areas.Add( m_Area.name, m_Area.penStrokes.bounds.top, m_Area.penStrokes.bounds.left, m_Area.penStrokes.bounds.width, m_Area.penStrokes.bounds.height, m_Area.type);
				// Shifting by minus the box origin gives box-relative coordinates, e.g. left 120
				// and top 40 turn point (125, 45) into (5, 5).
				m_xShift = -m_Area.penStrokes.bounds.left;
				m_yShift = -m_Area.penStrokes.bounds.top;
			}
			else
			{
				PenDoc.Paper.Areas.Add( m_Area.name, m_Area.bounds.top, m_Area.bounds.left, m_Area.bounds.width, m_Area.bounds.height, m_Area.type);
				m_xShift = 0;
				m_yShift = 0;
			}

			foreach( String attr in m_Area.attributeList)
			{
				PenDoc.Paper.Areas.Area( m_Area.name ).AddCustomAttribute( attr, m_Area.getAttribute( attr ) );
			}


			if (!m_Area.hasPenStrokes)
				return 0;

			IPenStrokes Strokes = m_Area.penStrokes;
			IEnumerator Iter = Strokes.GetEnumerator() ;
			if (Iter == null)
				return 0;

			int		Nb;
			float[] X;
			float[] Y;
			Byte[]	F;
			Calbelia.Pen.Document.AreaWriter	AreaWriter = new Calbelia.Pen.Document.AreaWriter( m_Area.name );

			decimal Time = 0;
			decimal Begin = 0;
			decimal End = 0;
			DateTime		BeginDate = new DateTime(1970,1,1,0,0,0);
			while (Iter.MoveNext())
			{
				IPenStroke Stroke = (IPenStroke)Iter.Current;
				Nb = Stroke.x.Length;
				X = new float [Nb];
				Y = new float [Nb];
				F = new Byte [Nb];

				if (m_xShift == 0 && m_yShift == 0)
				{
					Array.Copy( Stroke.x, X, Nb );
					Array.Copy( Stroke.y, Y, Nb );
					Array.Copy( Stroke.force, F, Nb );
				}
				else
				{
					for( int i=0 ; i<Nb ; ++i)
					{
						X[i] = Stroke.x[i] + m_xShift;
						Y[i] = Stroke.y[i] + m_yShift;
						F[i] = Stroke.force[i];
					}
				}

				AreaWriter.AddStroke( Stroke.duration, Stroke.startSecond, Stroke.startMillisecond, X, Y, F );

				// date of the last point
				Time = Convert.ToDecimal(Stroke.startSecond)+Convert.ToDecimal(Stroke.startMillisecond)/1000;
				// Begin == 0 marks the first stroke, so Begin ends at the earliest start and End
				// at the latest; e.g. starts 100.25 and 99.5 give Begin 99.5 and End 100.25.
				if ((Time < Begin) || (Begin == 0))
				{
					Begin = Time;
				}
				if (Time > End)
				{
					End = Time;
				}
			}

			AreaWriter.Add( PenDoc.Layers[0] );

			// set Time to the last modification
			PenDoc.Paper.Areas.Area( m_Area.name ).Last = End;

			// compute beginning of the serie
			TimeSpan	Elapsed = new TimeSpan(0,0,0, Convert.ToInt32(Begin, LResManager.InternalFormat) );
			// Begin is taken as seconds after the 1970 origin, rounded to a whole second by
			// Convert.ToInt32, then converted to local time.
			BeginDate += Elapsed;
			BeginDate = System.TimeZone.CurrentTimeZone.ToLocalTime(BeginDate);
			
			// Created only moves earlier: it is replaced when unset or when it is later than this
			// area's earliest stroke.
			if ((PenDoc.History.Created > BeginDate) || (PenDoc.History.Created == DateTime.MinValue))
			{
				PenDoc.History.Created = BeginDate;
			}

			return 0;
		}
	}
}
