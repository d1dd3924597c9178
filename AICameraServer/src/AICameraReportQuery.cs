/*
 * Builds the AI camera report. FillRows adds the report columns, keeps the stored events that
 * Matches accepts and fills one row per event with a text from Describe. Matches applies three
 * filters in turn: the camera list, the object class with its attributes and the drawn area.
 * Person, Face and Vehicle tags are hex numbers decoded by the tag codecs; road AI tags are
 * decoded by ffVehicle_v1. Colour indices and masks follow the shared Colors table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AICameraCommon.Filters;
using AICameraCommon.Models;
using Colors = AICameraClient.AICameraCommonLib.Colors;

namespace AICameraServer
{
    /// <summary>
    /// Answers the AI camera report: the stored events that pass the report filter, as rows with
    /// the columns the report page declares.
    /// </summary>
    public static class AICameraReportQuery
    {
        /// <summary>
        /// Event type of road AI vehicles; their tag is text decoded by ffVehicle_v1, not a hex
        /// number.
        /// </summary>
        private const string RoadAIType = "WisenetRoadAI Vehicle";

        public static void FillRows(DataTable results, IEnumerable<AICameraMetadata> events, AICameraReportFilter filter)
        {
            // Row values below are given in this column order; the table must not already have
            // these columns, or DataTable throws DuplicateNameException.
            results.Columns.Add("Snapshot", typeof(byte[]));
            results.Columns.Add("CameraName", typeof(Guid));
            results.Columns.Add("EventTime", typeof(DateTime));
            results.Columns.Add("CustomTag", typeof(string));

            foreach (var aiMeta in events.Where(e => Matches(filter, e)))
            {
                // A missing snapshot leaves the cell empty; a stored snapshot is Base64 decoded to
                // bytes.
                results.Rows.Add(aiMeta.Snapshot == null ? null : Convert.FromBase64String(aiMeta.Snapshot),
                    aiMeta.CameraName, aiMeta.EventTime, Describe(aiMeta));
            }
        }

        public static bool Matches(AICameraReportFilter filter, AICameraMetadata aiMeta)
        {
            // A null or empty camera list keeps every camera.
            if (filter.lstCameraGuid != null && filter.lstCameraGuid.Count > 0 && !filter.lstCameraGuid.Contains(aiMeta.CameraName))
            {
                return false;
            }

            return MatchesClass(filter, aiMeta) && MatchesArea(filter, aiMeta);
        }

        /// <summary>
        /// No class checked keeps every type; a checked class keeps its type, narrowed by each of
        /// its attribute pairs or groups that is partly checked.
        /// </summary>
        private static bool MatchesClass(AICameraReportFilter f, AICameraMetadata aiMeta)
        {
            // When no class is checked, every event passes, including types the switch below would
            // reject.
            if (!f.IsCheckedPerson && !f.IsCheckedFace && !f.IsCheckedVehicle && !f.IsCheckedLicensePlate && !f.IsCheckedFFGroup)
            {
                return true;
            }

            switch (aiMeta.EventType)
            {
                // Example: only Male checked gives Group(gender, true, false), so only gender
                // index 1 passes; for Bag, 1 means bag and 0 means no bag.
                case "Person":
                    var person = new person_v1();
                    person.SetUInt64(Tag(aiMeta));
                    return f.IsCheckedPerson
                        && Group(person.Gender, f.IsCheckedPersonMale, f.IsCheckedPersonFemale)
                        && Pair(person.Bag, 1, 0, f.IsCheckedPersonBag, f.IsCheckedPersonNoBag)
                        && ColorMatch(f.IsCheckedPersonUpperColor, person.UpColor1, person.UpColor2)
                        && ColorMatch(f.IsCheckedPersonLowerColor, person.LowColor1, person.LowColor2);
                case "Face":
                    var face = new face_v1();
                    face.SetUInt64(Tag(aiMeta));
                    // Glasses and mask use 1 for yes and 2 for no.
                    return f.IsCheckedFace
                        && Group(face.Gender, f.IsCheckedFaceMale, f.IsCheckedFaceFemale)
                        && Group(face.Age, f.IsCheckedFaceYoung, f.IsCheckedFaceAdult, f.IsCheckedFaceMiddle, f.IsCheckedFaceSenior)
                        && Pair(face.Glass, 1, 2, f.IsCheckedFaceGlasses, f.IsCheckedFaceNoGlasses)
                        && Pair(face.Mask, 1, 2, f.IsCheckedFaceMask, f.IsCheckedFaceNoMask);
                case "Vehicle":
                    var vehicle = new vehicle_v1();
                    vehicle.SetUInt64(Tag(aiMeta));
                    return f.IsCheckedVehicle
                        && Group(vehicle.Type, f.IsCheckedVehicleCar, f.IsCheckedVehicleBus, f.IsCheckedVehicleTruck, f.IsCheckedVehicleMotorcycle, f.IsCheckedVehicleBicycle)
                        && ColorMatch(f.IsCheckedVehicleColor, vehicle.Color1, vehicle.Color2);
                case "LicensePlate":
                    return f.IsCheckedLicensePlate;
                case RoadAIType:
                    var ff = new ffVehicle_v1();
                    ff.SetCustomTag(aiMeta.CustomTag ?? string.Empty);
                    // A plate entry matches as a case-insensitive substring, so "12" keeps any
                    // plate containing "12"; the other lists need an exact case-insensitive match.
                    return f.IsCheckedFFGroup
                        && (IsEmpty(f.lstFFPlate) || f.lstFFPlate.Any(p => ff.plateNumber.IndexOf(p.Trim(), StringComparison.OrdinalIgnoreCase) >= 0))
                        && OneOf(f.lstFFCountry, ff.countryCode) && OneOf(f.lstFFState, ff.regionCode)
                        && OneOf(f.lstFFType, ff.type) && OneOf(f.lstFFColor, ff.color)
                        // The picker lists a manufacturer only when it has no models; a checked
                        // model stands for its own, so either list may match.
                        && (IsEmpty(f.lstFFManufacturer) && IsEmpty(f.lstFFModel) || Has(f.lstFFManufacturer, ff.brand) || Has(f.lstFFModel, ff.model));
                // With any class checked, an event of an unknown type is dropped.
                default:
                    return false;
            }
        }

        /// <summary>
        /// For the cameras that have an area, only events whose movement map shares a cell with it.
        /// </summary>
        private static bool MatchesArea(AICameraReportFilter f, AICameraMetadata aiMeta)
        {
            // Without area lists, no area filter applies.
            if (f.lstCamGuidForHitmap == null || f.lstHitmap == null)
            {
                return true;
            }

            // Camera Guids are stored as strings, matched by position to lstHitmap; a malformed
            // entry makes Guid.Parse throw.
            var index = f.lstCamGuidForHitmap.FindIndex(g => Guid.Parse(g) == aiMeta.CameraName);
            if (index < 0)
            {
                return true;
            }

            var area = new ObjHitmap();
            area.SetBase64(f.lstHitmap[index]);
            var path = new ObjHitmap();
            path.SetBase64(aiMeta.Hitmap);
            // Example: area row 0 = 0xC0000000 (columns 0 and 1) and path row 0 = 0x40000000
            // (column 1) share a bit, so the event passes.
            return area.lstHitmap.Where((row, i) => (row & path.lstHitmap[i]) != 0).Any();
        }

        /// <summary>
        /// A group of checked values (index 1, 2, ...) narrows only when some but not all are checked.
        /// </summary>
        private static bool Group(ulong index, params bool[] isChecked)
        {
            // Example: checks {true, false}: index 1 passes and index 2 fails; index 0 (unknown)
            // fails unless all or none are checked, and an index past the list also fails.
            return isChecked.All(c => c) || isChecked.All(c => !c) || (index > 0 && (int)index <= isChecked.Length && isChecked[index - 1]);
        }

        private static bool Pair(ulong value, ulong yesValue, ulong noValue, bool yes, bool no)
        {
            // Both or neither checked means no narrowing; only "no bag" checked with no value 0
            // keeps only value 0.
            return yes == no || value == (yes ? yesValue : noValue);
        }

        /// <summary>An empty mask keeps all; otherwise either stored colour must be in it.</summary>
        private static bool ColorMatch(ulong mask, ulong color1, ulong color2)
        {
            // Example: Red is index 4, so its mask bit is 1 << 3 = 8; a colour1 of 4 matches a
            // mask containing 8. Index 0 has no bit and never matches a non-zero mask.
            return mask == 0 || ((Colors.ToMaskBit(color1) | Colors.ToMaskBit(color2)) & mask) != 0;
        }

        private static bool OneOf(List<string> values, string field)
        {
            return IsEmpty(values) || Has(values, field);
        }

        private static bool Has(List<string> values, string field)
        {
            // Filter entries are trimmed, the field is not; a null list never matches.
            return values != null && values.Any(v => string.Equals(v.Trim(), field, StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsEmpty(List<string> values) => values == null || values.Count == 0;

        /// <summary>
        /// Reads the tag as hex, so "1A" is 26; a null tag gives 0, and non-hex text throws
        /// FormatException.
        /// </summary>
        private static ulong Tag(AICameraMetadata aiMeta) => Convert.ToUInt64(aiMeta.CustomTag, 16);

        /// <summary>
        /// The event type and its attributes in words, decoded with the codecs that made the tag.
        /// </summary>
        public static string Describe(AICameraMetadata aiMeta)
        {
            var words = new List<string>();
            switch (aiMeta.EventType)
            {
                case "Person":
                    var person = new person_v1();
                    person.SetUInt64(Tag(aiMeta));
                    words.Add(Name(tag_v1.GenderNames, person.Gender));
                    // A bag is named only when present; no-bag adds nothing.
                    words.Add(person.Bag == 1 ? "bag" : null);
                    words.Add(ColorWords("top", person.UpColor1, person.UpColor2));
                    words.Add(ColorWords("bottom", person.LowColor1, person.LowColor2));
                    break;
                case "Face":
                    var face = new face_v1();
                    face.SetUInt64(Tag(aiMeta));
                    words.Add(Name(tag_v1.GenderNames, face.Gender));
                    words.Add(Name(face_v1.AgeNames, face.Age));
                    // Index 1 gives "glasses", 2 gives "no glasses", and 0 or anything else gives
                    // null, which is then dropped.
                    words.Add(Name(new[] { "glasses", "no glasses" }, face.Glass));
                    words.Add(Name(new[] { "mask", "no mask" }, face.Mask));
                    break;
                case "Vehicle":
                    var vehicle = new vehicle_v1();
                    vehicle.SetUInt64(Tag(aiMeta));
                    words.Add(Name(vehicle_v1.TypeNames, vehicle.Type));
                    words.Add(ColorWords("colour", vehicle.Color1, vehicle.Color2));
                    break;
                case RoadAIType:
                    var ff = new ffVehicle_v1();
                    ff.SetCustomTag(aiMeta.CustomTag ?? string.Empty);
                    // Added in this order; empty fields are dropped below.
                    words.AddRange(new[] { ff.plateNumber, ff.countryCode, ff.regionCode, ff.color, ff.type, ff.brand, ff.model });
                    break;
            }

            var attributes = words.Where(w => !string.IsNullOrEmpty(w)).ToList();
            // Example: a Person with gender 0, bag 1, top colours 4 and 0 and no bottom colours
            // gives "Person: bag, top Red"; with no attributes, only the type is returned.
            return attributes.Count == 0 ? aiMeta.EventType : aiMeta.EventType + ": " + string.Join(", ", attributes);
        }

        private static string Name(string[] names, ulong index)
        {
            // Indices are one-based; 0 or an index past the end gives null.
            return index > 0 && (int)index <= names.Length ? names[index - 1] : null;
        }

        private static string ColorWords(string part, ulong color1, ulong color2)
        {
            var colors = new[] { Name(Colors.Names, color1), Name(Colors.Names, color2) }.Where(c => c != null).ToList();
            // Example: colours 4 and 8 with part "top" give "top Red/Blue"; two unknown colours
            // give null.
            return colors.Count == 0 ? null : part + " " + string.Join("/", colors);
        }
    }
}
