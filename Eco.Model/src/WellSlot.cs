/*
 * Holds one assay slot within a well of an experiment: its quantity, assay role and call type,
 * with property-change notifications for the display values derived from them. GetWellSlots builds
 * slots from the parallel arrays of a zd_Well, one slot per entry. There are three comparisons:
 * Equals2 compares slot content, Equals also compares the experiment name, and IsIdMatch checks
 * only well and assay names. The experiment reference is not serialized, so a deserialized slot
 * has a null Experiment.
 */
using System.Collections.Generic;
using Eco.Common;
using Eco.Model.Messages;
using GalaSoft.MvvmLight.Messaging;
using Lorroza.Structs;
using System;

namespace Eco.Model
{
	[Serializable]
	public class WellSlot : NotificationObject, IEqual<WellSlot>, IEqual2<WellSlot>
	{
		public Experiment Experiment
		{
			get { return _experiment; }
			set { _experiment = value; }
		}

		public Well Well { get; set; }
		public Assay Assay { get; set; }

		/// <summary>
		/// Reads and writes the Well's flag, so setting it on one slot changes it for every slot
		/// sharing that Well object. No change notification is raised here.
		/// </summary>
		public bool IsPlateControl
		{
			get { return Well.IsPlateControl; }
			set { Well.IsPlateControl = value; }
		}

		/// <summary>
		/// StandardQuantity is also notified because it is derived from Quantity.
		/// </summary>
		public double? Quantity
		{
			get { return _quantity; }
			set
			{
				_quantity = value;
				RaisePropertyChanged(() => Quantity);
				RaisePropertyChanged(() => StandardQuantity);
			}
		}

		/// <summary>
		/// Shows a value only for a standard role with a finite, nonzero quantity. For example, 0.5
		/// gives "0.5" formatted with the current culture, while null, 0, infinity or NaN give an
		/// empty string.
		/// </summary>
		public string StandardQuantity
		{
			get
			{
				if (AssayRole.IsStandard &&
					(Quantity != null && !Quantity.Equals(0d) && !double.IsInfinity(Quantity.Value) && !double.IsNaN(Quantity.Value)))
				{
					return Quantity.Value.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Changing to a different instance clears CallType, which raises its own notifications.
		/// Assigning the same instance does nothing.
		/// </summary>
		public AssayRole AssayRole
		{
			get { return _assayRole; }
			set
			{
				if (!ReferenceEquals(_assayRole, value))
				{
					_assayRole = value;
					CallType = null;

					RaisePropertyChanged(() => AssayRole);
					RaisePropertyChanged(() => StandardQuantity);
				}
			}
		}

		/// <summary>
		/// Each entry of m_psaAmpliconId is an index into assays. Its position i is the slot index,
		/// which is also used to read that slot's quantity index and role from the other arrays.
		/// </summary>
		public static IList<WellSlot> GetWellSlots(Experiment experiment, Well well, zd_Well zdWell, IList<Assay> assays)
		{
			var wellSlots = new List<WellSlot>();
			for (int i = 0; i < zdWell.m_psaAmpliconId.Length; i++)
			{
				int assayIndex = (int)zdWell.m_psaAmpliconId.GetValue(i);
				wellSlots.Add(new WellSlot(experiment, well, zdWell, assays[assayIndex], i, assayIndex));
			}
			return wellSlots;
		}

		public WellSlot()
		{
		}

		public WellSlot(Experiment experiment, Well well, Assay assay, AssayRole assayRole, int wellSlotIndex)
			: this(experiment, well, assay, wellSlotIndex)
		{
			AssayRole = assayRole;
		}

		/// <summary>
		/// Id is copied from the experiment's RowIdentifier at construction.
		/// </summary>
		private WellSlot(Experiment experiment, Well well, Assay assay, int wellSlotIndex)
		{
			Id = experiment.RowIdentifier.RowId;
			Experiment = experiment;
			Well = well;
			Assay = assay;
			Index = wellSlotIndex;
		}

		/// <summary>
		/// Quantity is read only when the stored quantity index is not -1; otherwise it stays null.
		/// </summary>
		private WellSlot(Experiment experiment, Well well, zd_Well zdWell, Assay assay, int wellSlotIndex, int assayIndex)
			: this(experiment, well, assay, wellSlotIndex)
		{
			int quantityIndex = (int)zdWell.m_psaStdQuantityIndex.GetValue(wellSlotIndex);
			if (quantityIndex != -1)
			{
				Quantity = Assay.GetQuantities(quantityIndex);
			}

			AssayRole = AssayRole.GetAssayRole(
				(Lorroza.Enumerations.enumAssayRole)zdWell.m_psaAmpliconType.GetValue(wellSlotIndex));
		}

		public int Id { get; set; }

		public int Index { get; set; }

		/// <summary>
		/// Matches on well and assay names only, ignoring experiment, role, quantity and indexes.
		/// </summary>
		public bool IsIdMatch(WellSlot obj)
		{
			if (obj == null)
			{
				return false;
			}

			return Well.Name == obj.Well.Name && Assay.Name == obj.Assay.Name;
		}

		public bool Equals(WellSlot obj)
		{
			if (obj == null)
			{
				return false;
			}

			// A null Experiment on either side counts as a match.
			bool isEqualExperiment = Experiment == null || obj.Experiment == null || Experiment.Name == obj.Experiment.Name;
			if (Equals2(obj))
			{
				return isEqualExperiment;
			}

			return false;
		}

		/// <summary>
		/// Quantities are compared only when this slot's role is standard. For example, two slots
		/// with the same non-standard role and quantities 1 and 2 still match if the other fields
		/// agree.
		/// </summary>
		public bool Equals2(WellSlot obj)
		{
			if (obj == null)
			{
				return false;
			}

			bool isEqualQuantity = !AssayRole.IsStandard || Quantity.Equals(obj.Quantity);

			if (Assay.Name == obj.Assay.Name &&
				Assay.Reporter == obj.Assay.Reporter &&
				AssayRole.Name == obj.AssayRole.Name &&
				AssayRole.ShortName == obj.AssayRole.ShortName &&
				Id == obj.Id &&
				Index == obj.Index &&
				IsPlateControl == obj.IsPlateControl &&
				Well.Name == obj.Well.Name)
			{
				return isEqualQuantity;
			}
			return false;
		}

		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.AppendFormat(Assay.ToString());
			sb.AppendFormat(", Id={0}, ", Id);
			sb.AppendFormat("Index={0}, ", Index);
			sb.AppendFormat("Quantity={0}, ", Quantity);
			sb.AppendFormat("AssayRole={0}, ", AssayRole);
			sb.AppendFormat("IsPlateControl={0}", IsPlateControl);
			return sb.ToString();
		}

		public AssayRole CallType
		{
			get { return _callType; }
			set
			{
				if (!ReferenceEquals(_callType, value))
				{
					_callType = value;
					RaisePropertyChanged(() => CallType);
					RaisePropertyChanged(() => CallTypeName);
					RaisePropertyChanged(() => CallTypeMode);
				}
			}
		}

		/// <summary>
		/// Here the call type takes precedence over a control role, while CallTypeMode checks the
		/// control role first. So a ControlType role with a call type shows the call type's name
		/// but the mode "Control".
		/// </summary>
		public string CallTypeName
		{
			get
			{
				if (CallType != null)
				{
					return CallType.CombinedName;
				}

				if (AssayRole is ControlType)
				{
					return AssayRole.CombinedName;
				}
				return string.Empty;
			}
		}

		public string CallTypeMode
		{
			get
			{
				if (AssayRole is ControlType)
				{
					return "Control";
				}
				if (CallType != null)
				{
					return "Manual";
				}
				return string.Empty;
			}
		}

		private double? _quantity;
		private AssayRole _assayRole;
		[NonSerialized] 
		private Experiment _experiment;
		private AssayRole _callType; 
	}
}
