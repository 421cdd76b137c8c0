/*
 * Models a product article whose ArticleNumber, split on hyphens, decides its Category. An article
 * can be matched against an Mbus device by device type and an inclusive version range.
 * ArticleListItem carries only the ids of linked records, while Article holds the linked objects
 * themselves.
 */
using Velsavo.Helpers;
using System;

namespace Velsavo.Online.Models
{
    public class ArticleBase : IdentifiableObject<ArticleBase>
    {
        private string _ArticleNumber = null;

        public string ArticleNumber
        {
            get
            {
                return this._ArticleNumber;
            }
            // Category has a private setter, so this setter is the only place that changes it. It
            // is re-derived only when the number actually changes, and any number
            // ParseArticleNumber rejects, null included, gives Unknown.
            set
            {
                if (value != this._ArticleNumber)
                {
                    this._ArticleNumber = value;
                    // Update category
                    if (ParseArticleNumber(value, out string prefix, out ArticleCategory category, out int productNumber, out int variant))
                    {
                        this.Category = category;
                    }
                    else
                    {
                        this.Category = ArticleCategory.Unknown;
                    }
                }
            }
        }

        public string Description { get; set; }

        public string Name { get; set; }

        public string ManufacturerCode { get; set; }

        public byte DeviceType { get; set; }

        public byte FromMbusVersion { get; set; }
        public byte ToMbusVersion { get; set; }

        public ArticleCategory Category { get; private set; }

        public bool DualAntennaSupport { get; set; }

        public bool TimeSynchronization { get; set; }


        // Static helper methods

        public static bool ParseArticleNumber(string articleNumber, out string prefix, out ArticleCategory category, out int productNumber, out int variant)
        {
            // Splits on '-' and needs at least two parts with a numeric second part. For example
            // "AB-12-345-2" gives prefix "AB", the category EnumHelper.ParseEnum makes of 12 (with
            // Unknown as fallback), product number 345 and variant 2. A third or fourth part that
            // is not a number leaves 0 without failing, while "AB-x" returns false with prefix
            // already set to "AB".
            prefix = null;
            category = ArticleCategory.Unknown;
            productNumber = 0;
            variant = 0;
            if (!string.IsNullOrEmpty(articleNumber))
            {
                string[] parts = articleNumber.Split('-');
                if (parts != null && parts.Length >= 2)
                {
                    prefix = parts[0];
                    int categoryNumber = 0;
                    if (!int.TryParse(parts[1], out categoryNumber)) return false;
                    category = EnumHelper.ParseEnum<ArticleCategory>(categoryNumber, ArticleCategory.Unknown);
                    if (parts.Length > 2) int.TryParse(parts[2], out productNumber);
                    if (parts.Length > 3) int.TryParse(parts[3], out variant);
                    return true;
                }
            }
            return false;
        }

        public bool DoesMatchMbusVersion(byte mbusVersion)
        {
            // FromMbusVersion 0 matches no version at all. Otherwise the range is inclusive, so
            // From 3 and To 5 accept 3, 4 and 5 and reject 2 and 6.
            if (this.FromMbusVersion == 0) return false;
            else if (mbusVersion < this.FromMbusVersion) return false;
            else if (mbusVersion > this.ToMbusVersion) return false;
            else return true;
        }

        public bool DoesMatchMbusDevice(byte deviceType, byte mbusVersion)
        {
            if (this.DeviceType != deviceType)
                return false;
            if (!this.DoesMatchMbusVersion(mbusVersion))
                return false;
            return true;
        }

        public override string ToString()
        {
            return this.ArticleNumber;
        }
    }

    public class ArticleListItem : ArticleBase
    {
        public int? ConfigurationTemplateId { get; set; }
        public int? UserCredentialsId { get; set; }
        public int? ArticleCertificateId { get; set; }
        public int? AddressTemplateId { get; set; }
        public int? MiotyBlueprintId { get; set; }

    }

    public class Article : ArticleBase
    {
        public ConfigurationTemplate ConfigurationTemplate { get; set; }
        public UserCredentials UserCredentials { get; set; }
        public ArticleCertificate ArticleCertificate { get; set; }
        public AddressTemplate AddressTemplate { get; set; }
        public MiotyBlueprint MiotyBlueprint { get; set; }
    }
}
