/*
 * Logging and validation helpers used by CoreService. Asset.IsValid checks a request's shape for
 * its type and collects every problem, one per line. RequestType.IsValid checks the request type
 * against whether the asset already exists. AreValid checks each parameter entry. A true result
 * comes with an empty or null message.
 */
namespace Braroro.Elvovia.TC.Omnia.AssetManager.Logic
{
    using Braroro.Elvovia.TC.Libs.DataModels;
    using System.Collections.Generic;
    using System.Text;

    internal static class AssetExtensions
    {
        internal static string ToLog(this Asset asset)
        {
            return $"Asset: {asset.Uid} External Key: {asset.ExternalKey}";
        }

        /// <summary>
        /// Example: an Update with blank Uid, Id 0 and one parameter with a blank key appends two
        /// lines and returns false.
        /// </summary>
        internal static bool IsValid(this Asset asset, RequestType type, out string message)
        {
            if (asset is null)
            {
                message = "Asset can't be null";
                return false;
            }
            StringBuilder builder = new StringBuilder();
            switch (type)
            {
                case RequestType.Create:
                    if (!asset.Parameters.AreValid(out var messageAux)) builder.AppendLine(messageAux);
                    break;
                case RequestType.Delete:
                    // Delete needs only one identifier: a non-blank Uid or a non-zero Id.
                    if (string.IsNullOrWhiteSpace(asset.Uid) && asset.Id == 0) builder.AppendLine("Id or Uid can't be null");
                    break;
                case RequestType.Update:
                    if (string.IsNullOrWhiteSpace(asset.Uid) && asset.Id == 0) builder.AppendLine("Id or Uid can't be null");
                    if (!asset.Parameters.AreValid(out var parametersMessage)) builder.AppendLine(parametersMessage);
                    break;
                default:
                    builder.AppendLine($"Invalid Request {type}");
                    break;
            }

            // Valid exactly when nothing was appended.
            message = builder.ToString();
            return message.Length == 0;
        }

        /// <summary>
        /// Checks the request type against existence: Create needs no stored asset, Update and
        /// Delete need one, and any other type fails.
        /// </summary>
        public static bool IsValid(this RequestType type, bool exist, out string message)
        {
            message = null;
            switch (type)
            {
                case RequestType.Create:
                    if (exist) message = "Tries to insert an existing Asset";
                    break;
                case RequestType.Update:
                    if (!exist) message = "Tries to update Asset that don't exist";
                    break;
                case RequestType.Delete:
                    if (!exist) message = "Tries to delete Asset that don't exist";
                    break;
                default:
                    message = $"Invalid request type {type}";
                    break;
            }

            return message == null;
        }

        /// <summary>
        /// A null or empty list counts as valid. A null entry is reported by index and skips the
        /// key check, so each index yields at most one line.
        /// </summary>
        private static bool AreValid(this List<AssetParameter> parameters, out string message)
        {
            if (parameters == null || parameters.Count == 0)
            {
                message = null;
                return true;
            }

            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i] is null)
                {
                    builder.AppendLine($"Parameter [{i}] can't be null");
                    continue;
                }

                if (string.IsNullOrWhiteSpace(parameters[i].Key))
                {
                    builder.AppendLine($"Parameter [{i}] key can't be null");
                }
            }

            message = builder.ToString();
            return builder.Length == 0;
        }
    }
}
