/*
 * Packs the attributes of a detected person, vehicle or face into one 64-bit custom tag and
 * unpacks them again. GetUInt64 in each class joins tag_v1.Header with one four-bit tag_v1.Field
 * per attribute. SetUInt64 reads the header and the same slots back with tag_v1.Read, so an
 * attribute must use the same slot number in both methods. The Get…Idx helpers turn attribute
 * names into the 1-based indexes the slots hold.
 */
using System;
using Colors = AICameraClient.AICameraCommonLib.Colors;

namespace AICameraServer
{
    /// <summary>
    /// The layout the object tags share with licenseplate_v1: version in bits 60-63, likelihood in
    /// 48-59, then four-bit attribute indexes from bit 44 down; an index of 0 means unknown.
    /// </summary>
    internal static class tag_v1
    {
        /// <summary>
        /// Shared by person_v1 and face_v1, so "Male" is index 1 and "Female" index 2 in both tags.
        /// </summary>
        internal static readonly string[] GenderNames = { "Male", "Female" };

        internal static ulong Header(ulong likelihood)
        {
            // Always writes version 1, whatever the caller's Version field holds. A likelihood
            // above 4095 is cut to its low 12 bits: 0x1050 becomes 0x050.
            return (1UL << 0x3C) | ((likelihood & 0xFFF) << 0x30);
        }

        internal static ulong Field(ulong value, int slot)
        {
            // Slot 0 fills bits 44-47, slot 1 bits 40-43, and so on; slot 5, the last one
            // person_v1 uses, fills bits 24-27. A value above 15 keeps only its low four bits, so
            // 17 is stored as 1.
            return (value & 0xF) << (0x2C - 4 * slot);
        }

        internal static void Read(ulong tag, int slot, out ulong value)
        {
            value = (tag >> (0x2C - 4 * slot)) & 0xF;
        }

        internal static void ReadHeader(ulong tag, out ulong version, out ulong likelihood)
        {
            version = (tag >> 0x3C) & 0xF;
            likelihood = (tag >> 0x30) & 0xFFF;
        }

        /// <summary>1-based position of the name in the table, ignoring case; 0 when absent.</summary>
        internal static ulong Index(string name, string[] names)
        {
            // The name is trimmed before it is compared. FindIndex gives -1 for a name that is not
            // found or is null, so that case returns 0, the "unknown" index.
            return (ulong)(Array.FindIndex(names, n => string.Equals(n, name?.Trim(), StringComparison.OrdinalIgnoreCase)) + 1);
        }
    }

    public class person_v1
    {
        public ulong Version;
        public ulong Likelihood;
        public ulong Gender;
        public ulong Bag;
        public ulong UpColor1;
        public ulong UpColor2;
        public ulong LowColor1;
        public ulong LowColor2;

        public ulong GetGenderIdx(string gender) => tag_v1.Index(gender, tag_v1.GenderNames);

        public ulong GetColorIdx(string color) => Colors.GetIndex(color);

        public ulong GetUInt64()
        {
            // Worked example: Likelihood 0x50 and Gender 2 (Female), with every other field 0,
            // give 0x1000000000000000 | 0x0050000000000000 | 0x0000200000000000 =
            // 0x1050200000000000.
            return tag_v1.Header(Likelihood) | tag_v1.Field(Gender, 0) | tag_v1.Field(Bag, 1)
                | tag_v1.Field(UpColor1, 2) | tag_v1.Field(UpColor2, 3) | tag_v1.Field(LowColor1, 4) | tag_v1.Field(LowColor2, 5);
        }

        public void SetUInt64(ulong customTag)
        {
            // Version is taken from the tag as it stands. It can differ from 1, because GetUInt64
            // ignores it on the way out.
            tag_v1.ReadHeader(customTag, out Version, out Likelihood);
            tag_v1.Read(customTag, 0, out Gender);
            tag_v1.Read(customTag, 1, out Bag);
            tag_v1.Read(customTag, 2, out UpColor1);
            tag_v1.Read(customTag, 3, out UpColor2);
            tag_v1.Read(customTag, 4, out LowColor1);
            tag_v1.Read(customTag, 5, out LowColor2);
        }
    }

    public class vehicle_v1
    {
        internal static readonly string[] TypeNames = { "Car", "Bus", "Truck", "Motorcycle", "Bicycle" };

        public ulong Version;
        public ulong Likelihood;
        public ulong Type;
        public ulong Color1;
        public ulong Color2;

        public ulong GetVehicleTypeIdx(string type) => tag_v1.Index(type, TypeNames);

        public ulong GetColorIdx(string color) => Colors.GetIndex(color);

        public ulong GetUInt64()
        {
            // Type goes in slot 0 as an index into TypeNames: Car is 1 and Bicycle is 5.
            return tag_v1.Header(Likelihood) | tag_v1.Field(Type, 0) | tag_v1.Field(Color1, 1) | tag_v1.Field(Color2, 2);
        }

        public void SetUInt64(ulong customTag)
        {
            tag_v1.ReadHeader(customTag, out Version, out Likelihood);
            tag_v1.Read(customTag, 0, out Type);
            tag_v1.Read(customTag, 1, out Color1);
            tag_v1.Read(customTag, 2, out Color2);
        }
    }

    /// <summary>
    /// Glass and Mask: 1 worn, 2 not worn, 0 unknown.
    /// </summary>
    public class face_v1
    {
        internal static readonly string[] AgeNames = { "Young", "Adult", "Middle", "Senior" };

        public ulong Version;
        public ulong Likelihood;
        public ulong Gender;
        public ulong Age;
        public ulong Glass;
        public ulong Mask;

        public ulong GetGenderIdx(string gender) => tag_v1.Index(gender, tag_v1.GenderNames);

        public ulong GetAgeIdx(string age) => tag_v1.Index(age, AgeNames);

        public ulong GetUInt64()
        {
            return tag_v1.Header(Likelihood) | tag_v1.Field(Gender, 0) | tag_v1.Field(Age, 1) | tag_v1.Field(Glass, 2) | tag_v1.Field(Mask, 3);
        }

        public void SetUInt64(ulong customTag)
        {
            tag_v1.ReadHeader(customTag, out Version, out Likelihood);
            tag_v1.Read(customTag, 0, out Gender);
            tag_v1.Read(customTag, 1, out Age);
            tag_v1.Read(customTag, 2, out Glass);
            tag_v1.Read(customTag, 3, out Mask);
        }
    }
}
