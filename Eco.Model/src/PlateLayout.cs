/*
 * Represents a serializable plate layout made of wells, samples, assays, markers, control types
 * and thermal profile stages. Plate-wide queries and bulk actions work by looping over Wells.
 * IsMasterPlate raises a property-changed notification only when its value changes. Assigning
 * ThermalProfileStages can broadcast an UpdateThermalProfile message through the default MvvmLight
 * messenger, gated by a static switch. Row and column counts come from application settings, not
 * from the well list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eco.Common;
using Eco.Model.Messages;
using GalaSoft.MvvmLight.Messaging;
using Lorroza.Enumerations;

namespace Eco.Model
{
    [Serializable]
    public class PlateLayout : NotificationObject
    {
        #region [ Fields ]

        /// <summary>
        /// This switch is static, so it is shared by every layout. When it is false, assigning
        /// ThermalProfileStages stores the list without sending any message.
        /// </summary>
        public static bool ActivateThermalProfileEvents = true;

        #endregion

        #region [ Properties ]

        private bool _isMasterPlate;
        
        public bool IsMasterPlate
        {
            get { return _isMasterPlate; }
            set
            {
                // Returning early on an unchanged value keeps listeners from receiving a
                // notification for an assignment that changes nothing.
                if (value == _isMasterPlate)
                {
                    return;
                }
                _isMasterPlate = value;
                RaisePropertyChanged(() => IsMasterPlate);
            }
        }

        public IList<Marker> Markers { get; set; }
        public IList<Assay> Assays { get; set; }
        public IList<Sample> Samples { get; set; }
        public IList<ControlType> ControlTypes { get; set; }
        public IList<Well> Wells { get; set; }

        private IList<ThermalProfileStage> _thermalProfileStages;

        public IList<ThermalProfileStage> ThermalProfileStages
        {
            get { return _thermalProfileStages; }
            set
            {
                // The list is stored before the message is sent. HasMelt is true when at least one
                // stage has the Melt stage type.
                _thermalProfileStages = value;
                if (ActivateThermalProfileEvents)
                {
                    Messenger.Default.Send(new UpdateThermalProfile { HasMelt = value.Any(stage => stage.StageType == enumStageType.Melt) });
                }
            }
        }
        
        /// <summary>
        /// Both dimensions are read from settings on every access, so they are the same for every
        /// layout whatever Wells holds.
        /// </summary>
        public int Rows { get { return Properties.Settings.Default.MaxWellRows; } }
        public int Columns { get { return Properties.Settings.Default.MaxWellColumns; } }
        
        #endregion

        #region  [ Methods ]

        public Well GetWell(string wellname)
        {
            // Names are compared with exact, case-sensitive equality. Returns null when no well
            // matches, or the first match when names repeat.
            return Wells.FirstOrDefault(well => (well.Name == wellname));
        }

        public void UnassignAllPlateControl()
        {
            foreach (var well in Wells)
            {
                well.IsPlateControl = false;
            }
        }

        public bool IsMultiplex
        {
            get
            {
                // An empty Wells list gives false.
                return Wells.Any(well => well.IsMultiplex);
            }
        }
        
        public bool IsEmpty
        {
            // A plate with zero wells also counts as empty.
            get { return !Wells.Any(well => (well.WellSlots.Count > 0)); }
        }

        #region [ Dye Conflicts ]

        public void CheckDyeConflict()
        {
            foreach (var well in Wells)
            {
                // Each well checks its own conflicts, and HasDyeConflict below reports whether any
                // well ended up flagged.
                well.CheckDyeConflict();
            }
        }

        public bool HasDyeConflict
        {
            get { return Wells.Any(well => well.HasDyeConflict); }
        }

        #endregion

        public void RemoveExcludedState(IList<Well> selectedWells)
        {
            // Only the wells passed in are touched; excluded wells that are not empty keep their
            // state.
            foreach (var well in selectedWells)
            {
                //well with null slots still counts as having 1 default slot
                if (well.IsEmpty)
                {
                    well.Excluded = false;
                }
            }
        }

        /// <summary>
        /// This is an overload that takes a PlateLayout, not an override of object.Equals. Lists
        /// are compared through ObjectUtility.Compare, and a null argument gives false.
        /// </summary>
        public bool Equals(PlateLayout obj)
        {
            if (obj == null)
            {
                return false;
            }
            
            return IsMasterPlate == obj.IsMasterPlate &&
                   ObjectUtility.Compare(Samples, obj.Samples) &&
                   ObjectUtility.Compare(Assays, obj.Assays) &&
                   ObjectUtility.Compare(Markers, obj.Markers) &&
                   ObjectUtility.Compare(Wells, obj.Wells) &&
                   ObjectUtility.Compare(ThermalProfileStages, obj.ThermalProfileStages);

        }
        #endregion
    }
}
