using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using PRIRONOR.Util;
using Newtonsoft.Json;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// This is used to store the indicator and its parameters in an XML file when saving charts and studiesgroups
	/// </summary>
	[Serializable]
	public class CIndXML
	{
		[NonSerialized]
		System.Type _indType;

		/// <summary>
		/// Only one of IndID and IndTypeStr is filled by the IndType setter: IndTypeStr holds the
		/// full type name only when no indicator ID exists for the type.
		/// </summary>
		public string IndTypeStr = null;
		public string IndID = null;

		public string ValueName = null;

		public bool NoParams = false;


		/// <summary>
		/// Required for serialization
		/// </summary>
		public CIndXML()
		{
		}

		/// <summary>
		/// Used when saving chart
		/// </summary>
		/// <param name="currentIndicator"></param>
		/// <param name="ForPaintbar"></param>
		public CIndXML(ChartIndicator currentIndicator, bool ForPaintbar=false)
		{
			IndType = currentIndicator.Indicator.GetType();
			LinkedToNext = currentIndicator.IsLinkedToNext;
			LinkedUnsynched = currentIndicator.IsUnsynced;
			InstanceID = currentIndicator.InstanceID;
			// ForChart is clamped to its sign, so any negative becomes -1 and any positive becomes
			// 1.
			ForChart = (currentIndicator.ForChart < 0) ? -1 : (currentIndicator.ForChart > 0) ? 1 : 0;

			ParamValues = new List<ParVal>();

			// Patterns derives from Paintbar but is handled here like an ordinary indicator.
			var indIsPaintbar = (currentIndicator.Indicator is Ind_Paintbar && !(currentIndicator.Indicator is Ind_Patterns)) ;
			var pb = (indIsPaintbar) ? (currentIndicator.Indicator as Ind_Paintbar).ThePaintbar : null;

			foreach(ParVal curVal in currentIndicator.ParamValues)
			{
				if(ForPaintbar)
				{
					//For paintbars, the common param IDs do not need to be saved.
					if(IndParamDef.IsCommonID(curVal.ID) && curVal.ID != 100010) continue;
				}


				var par = currentIndicator.ParamsForDisplay[curVal.ID];
	
				if(indIsPaintbar)
				{
					//If adding a parameter that may not be dynamic (Fill/Stroke secondary color on Bars section, and that is not available (e.g. asks/bids data not loaded, we add it as well anyway as a normal parameter (will never be shown, but it means this Paintbar section remains, making sure restore of masks stored earlier will work properly)
					if(IndParamDef.IsPBDynamicParamID(curVal.ID)) //Only do for dynamic params for efficiency
					{
						//If the dynamic params are not available, they will just not be added to the param list
						if(pb != null && ((Indicator)pb).ParamDefinitions[curVal.ID] != null) ParamValues.Add(new ParVal(curVal));
					}
					else ParamValues.Add(new ParVal(curVal));
				}
				else if(curVal != par.DefaultValue | ForPaintbar | curVal.ID == 95)
				{
					ParamValues.Add(new ParVal(curVal));
				}
			}
			// An empty list becomes null so that nothing is written for it.
			if(ParamValues.Count == 0)
			{
				ParamValues = null;
			}
		}

		/// <summary>
		/// The OLD argument is never read; this overload stores every parameter value, defaults
		/// included.
		/// </summary>
		public CIndXML(ChartIndicator currentIndicator, int OLD)
		{
			IndType = currentIndicator.Indicator.GetType();
			LinkedToNext = currentIndicator.IsLinkedToNext;
			LinkedUnsynched = currentIndicator.IsUnsynced;
			InstanceID = currentIndicator.InstanceID;
			ForChart = (currentIndicator.ForChart < 0) ? -1 : (currentIndicator.ForChart > 0) ? 1 : 0;

			ParamValues = new List<ParVal>();
			foreach(var par in currentIndicator.ParamValues)
			{
				ParamValues.Add(new ParVal(par));
			}
			if(ParamValues.Count == 0)
			{
				ParamValues = null;
			}
		}
		#region Props

		[XmlIgnore]
		[JsonIgnore]
		public System.Type IndType
		{
			get
			{
				// The type is resolved lazily, first from IndID and then from IndTypeStr, and the
				// result is cached.
				if(_indType == null)
				{
					// Find type from ID
					_indType = Indicator.GetIndicatorType(IndID);

					if(_indType == null && !string.IsNullOrWhiteSpace(IndTypeStr))
						ObjectUtil.TryFindType(IndTypeStr, out _indType);
				}
				return _indType;
			}
			set
			{
				_indType = value;

				if (value != null)
				{
					IndID = Indicator.GetIndicatorID(_indType);

					if (string.IsNullOrWhiteSpace(IndID))
						IndTypeStr = _indType.FullName;
					else
						IndTypeStr = null;
				}
			}
		}

		[DefaultValue(false)]
		public bool LinkedToNext { get; set; }

		[DefaultValue(false)]
		public bool LinkedUnsynched { get; set; }

		[DefaultValue(0)]
		public int ForChart { get; set; }

		public int InstanceID { get; set; }

		public List<ParVal> ParamValues { get; set; }
		#endregion

		public override bool Equals(Object obj)
		{
			if(obj == null)
			{
				return false;
			}

			CIndXML p = obj as CIndXML;
			if((Object)p == null)
			{
				return false;
			}

			return Equals(p);
		}

		public bool Equals(CIndXML p)
		{
			if((Object)p == null)
			{
				return false;
			}
			if(p.IndID != IndID || p.IndTypeStr != IndTypeStr)
				return false;

			if(p.ValueName != ValueName)
				return false;

			// When both sides have NoParams set, parameters are not compared. Otherwise the lists
			// are compared in order, and null equals only null.
			if(p.NoParams && NoParams)
				return true;
			else if(p.NoParams != NoParams)
				return false;
			else if(p.ParamValues == null || ParamValues == null)
				return p.ParamValues == ParamValues;
			else if(p.ParamValues.Count != ParamValues.Count)
				return false;
			else
			{
				for(int i = 0; i < ParamValues.Count; i++)
				{
					if(ParamValues[i] != p.ParamValues[i])
						return false;
				}
				return true;
			}
		}
	}
}
