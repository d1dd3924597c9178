/*
 * licenseplate_v1 packs a version and a likelihood into a 64-bit tag and reads them back, and
 * ffVehicle_v1 splits a semicolon-separated tag into vehicle text fields.
 */
using System;
using System.Collections.Generic;

namespace AICameraServer
{
    public class licenseplate_v1
    {
        /// <summary>
        /// The version occupies the top four bits, 60 to 63.
        /// </summary>
        private static ulong Version_bitMask = 0xF;
        private static int Version_bitposition = 0x3C;

        /// <summary>
        /// The likelihood occupies the twelve bits 48 to 59.
        /// </summary>
        private static ulong Likelihood_bitMask = 0xFFF;
        private static int Likelihood_bitposition = 0x30;

        public ulong Version;
        public ulong Likelihood;

        public ulong GetUInt64()
        {
            ulong tagUint64 = 0;

            tagUint64 |= 1UL << Version_bitposition;

            tagUint64 |= Likelihood << Likelihood_bitposition;

            return tagUint64;
        }

        /// <summary>
        /// Example: a tag holding 1 in bits 60 to 63 and 5 in bits 48 to 59 gives Version 1 and
        /// Likelihood 5; the low 48 bits are ignored.
        /// </summary>
        public void SetUInt64(ulong customTag)
        {
            Version = (customTag >> Version_bitposition) & Version_bitMask;

            Likelihood = (customTag >> Likelihood_bitposition) & Likelihood_bitMask;
        }
    }

    public class ffVehicle_v1
    {
        public ulong Version;
        public List<string> lstStrKey = new List<string>();
        public List<string> lstStrData = new List<string>();
        public string plateNumber = "";
        public string countryCode = "";
        public string regionCode = "";
        public string color = "";
        public string type = "";
        public string brand = "";
        public string model = "";

        /// <summary>
        /// The tag must split into exactly eight parts, such as seven fields and a trailing
        /// semicolon; any other count leaves every field unchanged, and the eighth part is unused.
        /// </summary>
        public void SetCustomTag(string customTag)
        {
            string[] strArr = customTag.Split(new char[] { ';' });

            if (strArr.Length == 8)
            {
                plateNumber = strArr[0];
                countryCode = strArr[1];
                regionCode = strArr[2];
                color = strArr[3];
                type = strArr[4];
                brand = strArr[5];
                model = strArr[6];
            }

            Array.Clear(strArr, 0, strArr.Length);
        }
    }
}
