/*
 * Carries the criteria for a camera report query as settable properties with no logic: camera
 * Guids, a playback privilege flag, grouped person, face, vehicle and license-plate selections,
 * then several string lists. Every property starts at its type's default, so Booleans are false,
 * the numeric color fields are 0 and every list is null until assigned.
 */
namespace AICameraCommon.Filters
{
    using System.Collections.Generic;
    using System;

    public class AICameraReportFilter
    {
        /// <summary>
        /// Holds cameras as Guid values, whereas lstCamGuidForHitmap holds them as strings.
        /// </summary>
        public List<Guid> lstCameraGuid { get; set; }
        public Boolean HasPrivilegePlaybackVideo { get; set; }
        public Boolean IsCheckedPerson { get; set; }
        public Boolean IsCheckedPersonMale { get; set; }
        public Boolean IsCheckedPersonFemale { get; set; }
        /// <summary>
        /// Unlike the Boolean neighbors, this holds an unsigned 64-bit number and defaults to 0.
        /// </summary>
        public UInt64 IsCheckedPersonUpperColor { get; set; }
        public UInt64 IsCheckedPersonLowerColor { get; set; }
        public Boolean IsCheckedPersonBag { get; set; }
        public Boolean IsCheckedPersonNoBag { get; set; }
        public Boolean IsCheckedFace { get; set; }
        public Boolean IsCheckedFaceMale { get; set; }
        public Boolean IsCheckedFaceFemale { get; set; }
        public Boolean IsCheckedFaceYoung { get; set; }
        public Boolean IsCheckedFaceAdult { get; set; }
        public Boolean IsCheckedFaceMiddle { get; set; }
        public Boolean IsCheckedFaceSenior { get; set; }
        public Boolean IsCheckedFaceGlasses { get; set; }
        public Boolean IsCheckedFaceNoGlasses { get; set; }
        public Boolean IsCheckedFaceMask { get; set; }
        public Boolean IsCheckedFaceNoMask { get; set; }
        public Boolean IsCheckedVehicle { get; set; }
        public Boolean IsCheckedVehicleCar { get; set; }
        public Boolean IsCheckedVehicleBus { get; set; }
        public Boolean IsCheckedVehicleTruck { get; set; }
        public Boolean IsCheckedVehicleMotorcycle { get; set; }
        public Boolean IsCheckedVehicleBicycle { get; set; }
        /// <summary>
        /// Unsigned 32-bit, narrower than the 64-bit person color fields, and defaults to 0.
        /// </summary>
        public UInt32 IsCheckedVehicleColor { get; set; }
        public Boolean IsCheckedLicensePlate { get; set; }
        public Boolean IsCheckedFFGroup { get; set; }
        public List<string> lstFFPlate { get; set; }
        public List<string> lstFFCountry { get; set; }
        public List<string> lstFFState { get; set; }
        public List<string> lstFFType { get; set; }
        public List<string> lstFFColor { get; set; }
        public List<string> lstFFManufacturer { get; set; }
        public List<string> lstFFModel { get; set; }
        public List<string> lstCamGuidForHitmap { get; set; }
        public List<string> lstHitmap { get; set; }

    }
}
