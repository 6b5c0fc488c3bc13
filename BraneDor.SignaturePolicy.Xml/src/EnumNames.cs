namespace BraneDor.SignaturePolicy.Xml
{
    using System;
    using System.Collections.Generic;
    using BraneDor.SignaturePolicy.Enum;

    /// <summary>
    /// The policy's enums as the XML writes them, by the one name of each value, and reads them:
    /// by that name, or by the other name that callers use for the same value and that stored
    /// policies and label templates may hold.
    /// </summary>
    internal static class EnumNames
    {
        private static readonly Dictionary<string, object> OtherNames = new Dictionary<string, object>
        {
            { "ESignType.SignatureMain", ESignType.Seal },
            { "ESignPolicyRole.Signer", ESignPolicyRole.PS },
            { "ESignPolicyDeleted.Creator", ESignPolicyDeleted.AuthorOnly },
            { "ESignPolicyDeleted.Free", ESignPolicyDeleted.All },
            { "ESignPolicyDeleted.Duty", ESignPolicyDeleted.Never },
            { "ESignatureLabelPosition.TopRight", ESignatureLabelPosition.Top },
            { "ESignatureLabelPosition.LeftTop", ESignatureLabelPosition.Top },
            { "ESignatureLabelPosition.BottomRight", ESignatureLabelPosition.Buttom },
            { "ESignatureLabelPosition.Custom", ESignatureLabelPosition.Buttom },
            { "ESignatureLabelPosition.Right", ESignatureLabelPosition.Buttom },
            { "ESignatureLabelBackground.Solid", ESignatureLabelBackground.Color },
            { "ESignatureLabelBackground.BackgroundImage", ESignatureLabelBackground.Image },
            { "ESignatureLabelBackground.File", ESignatureLabelBackground.Image },
            { "ESignatureLabelSheet.Default", ESignatureLabelSheet.Number },
            { "ESignatureLabelSheet.Numbers", ESignatureLabelSheet.Number },
            { "ESignatureLabelType.Text", ESignatureLabelType.Office },
            { "ESignatureLabelType.Image", ESignatureLabelType.Pdf },
            { "ESignatureLabelType.ImageText", ESignatureLabelType.Pdf },
            { "ESignatureLabelType.Custom", ESignatureLabelType.Pdf },
        };

        internal static T Read<T>(string name) where T : struct
        {
            object value;
            return OtherNames.TryGetValue(typeof(T).Name + "." + name, out value) ? (T)value : (T)System.Enum.Parse(typeof(T), name);
        }
    }
}
