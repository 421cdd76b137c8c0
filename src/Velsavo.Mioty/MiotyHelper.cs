/*
 * Turns blueprint JSON into a MiotyBlueprint and then uses that blueprint to decode raw uplink
 * bytes into named values. BuildBlueprintFromJson deserializes the DTOs and resolves each uplink's
 * payload entries against the component table, giving one MiotyBlueprintPayload per uplink that
 * converted. ExtractPayload picks one of those payloads, reads each field's raw value from the
 * bytes in list order through one shared BitReader, and passes it through the component's optional
 * formula. The EUI64 helpers check an identifier and cut its short ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Velsavo.Helpers;
using Velsavo.Mioty.Dtos;
using Velsavo.Mioty.Models;
using Velsavo.Utils;
using log4net;
using Newtonsoft.Json;
using NCalc;

namespace Velsavo.Mioty {
    public static class MiotyHelper {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MiotyHelper));

        /// <summary>
        /// Returns false for null or empty input, and otherwise returns whether the input matches
        /// the pattern from RegExHelper.MiotyEui64.
        /// </summary>
        public static bool IsValidEui64(string eui64) {
            if (string.IsNullOrEmpty(eui64)) {
                return false;
            }

            if (!Regex.IsMatch(eui64, RegExHelper.MiotyEui64())) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the last four characters, so "0011223344556677" gives "6677". The only checks
        /// here are for blank input and a minimum length of four, not for EUI64 format.
        /// </summary>
        public static string ExtractShortIdFromEui64(string eui64) {
            if (string.IsNullOrWhiteSpace(eui64) || eui64.Length < 4) {
                throw new Exception("Failed to extract short ID from invalid MIOTY EUI64!");
            }

            return eui64.Substring(eui64.Length - 4);
        }

        /// <summary>
        /// Returns null instead of throwing. Malformed JSON, a JSON null, a missing meta object or
        /// a missing uplink list each end in a logged error here. Uplinks that fail on their own
        /// are dropped inside ConvertDtoIntoBlueprintPayloads, so a non-null result may hold fewer
        /// payloads than the JSON has.
        /// </summary>
        public static MiotyBlueprint BuildBlueprintFromJson(string json) {
            try {
                var blueprintDto = JsonConvert.DeserializeObject<MiotyBlueprintDto>(json);
                var payloads = ConvertDtoIntoBlueprintPayloads(blueprintDto);

                return new MiotyBlueprint {
                    Name = blueprintDto.Meta.Name,
                    TypeEui = blueprintDto.TypeEui,
                    Article = blueprintDto.Meta.Article,
                    Vendor = blueprintDto.Meta.Vendor,
                    Version = blueprintDto.Version,
                    FirmwareVersion = blueprintDto.Meta.FirmwareVersion,
                    HardwareVersion = blueprintDto.Meta.HardwareVersion,
                    Payloads = payloads
                };
            } catch (Exception e) {
                Logger.Error("Failed to build MIOTY blueprint from JSON!", e);
            }

            return null;
        }

        /// <summary>
        /// With no uplinkId this uses the first blueprint payload; with one, it uses the first
        /// payload whose UplinkId equals it, and no match throws. Fields keep blueprint order in
        /// the result, with RawValue read from the bits and Value computed by the formula. A field
        /// with an unhandled type throws, and no partial result is returned.
        /// </summary>
        public static MiotyPayload ExtractPayload(byte[] dataBytes, MiotyBlueprint blueprint, int? uplinkId = null) {
            var miotyPayload = new MiotyPayload();

            var blueprintPayload = uplinkId.HasValue ?
                                       blueprint.Payloads.FirstOrDefault(p => p.UplinkId == uplinkId) :
                                       blueprint.Payloads.FirstOrDefault();

            if (blueprintPayload == null) {
                throw new Exception("Failed to find matching payload definition for the provided data packet!");
            }

            var bits = new BitReader(dataBytes);

            foreach (var pf in blueprintPayload) {
                var miotyPayloadField = new MiotyPayloadField {
                    Name = pf.Name,
                    Unit = pf.Unit
                };

                switch (pf.Type) {
                    case MiotyBlueprintPayloadFieldType.Bool:
                        miotyPayloadField.RawValue = bits.ReadAsBool(pf.SizeBits);
                        break;

                    case MiotyBlueprintPayloadFieldType.Uint:
                        miotyPayloadField.RawValue = bits.ReadAsUint(pf.SizeBits, pf.LittleEndian);
                        break;

                    case MiotyBlueprintPayloadFieldType.Ulong:
                        miotyPayloadField.RawValue = bits.ReadAsUlong(pf.SizeBits, pf.LittleEndian);
                        break;

                    default:
                        throw new Exception($"Invalid field type for field '{pf.Name}'!");
                }

                miotyPayloadField.Value = CalculateValueFromRawValue(miotyPayloadField.RawValue, pf.Function);

                miotyPayload.Add(miotyPayloadField);
            }

            return miotyPayload;
        }

        /// <summary>
        /// Every '$' in the formula becomes the parameter x, so "$ * 2" is evaluated with x bound
        /// to the raw value, and 21 gives 42. An empty formula, or one that fails to parse or
        /// evaluate, leaves the raw value unchanged and only logs a warning.
        /// </summary>
        private static object CalculateValueFromRawValue(object rawValue, string function) {
            object value = rawValue;

            if (!string.IsNullOrWhiteSpace(function)) {
                try {
                    function = function.Replace('$', 'x');

                    var expression = new Expression(function);
                    expression.Parameters["x"] = rawValue;

                    value = expression.Evaluate();
                } catch (Exception e) {
                    Logger.Warn("Failed applying func to Mioty field", e);
                }
            }

            return value;
        }

        /// <summary>
        /// Builds one payload per uplink and copies size, type, unit, formula and byte order from
        /// the component that each entry names. Each uplink is converted inside its own try, so an
        /// unknown component key, an unconvertible type or a null payload list drops only that
        /// uplink. A null uplink list throws out to the caller.
        /// </summary>
        private static MiotyBlueprintPayload[] ConvertDtoIntoBlueprintPayloads(MiotyBlueprintDto blueprintDto) {
            List<MiotyBlueprintPayload> payloads = new List<MiotyBlueprintPayload>();

            foreach (var uplinkDto in blueprintDto.Uplinks) {
                try {
                    MiotyBlueprintPayload miotyBlueprintPayload = new MiotyBlueprintPayload {
                        UplinkId = uplinkDto.Id
                    };

                    foreach (var payloadField in uplinkDto.Payload) {
                        // The dictionary comes from deserialization with the default string
                        // comparer, so component keys must match case exactly.
                        if (blueprintDto.Components.TryGetValue(payloadField.Component, out var componentDto)) {
                            miotyBlueprintPayload.Add(new MiotyBlueprintPayloadField {
                                Name = payloadField.Name,
                                ComponentName = payloadField.Component,
                                SizeBits = componentDto.Size,
                                Type = MiotyBlueprintPayloadField.ConvertType(componentDto.Type),
                                Unit = componentDto.Unit,
                                Function = componentDto.Function,
                                LittleEndian = componentDto.LittleEndian
                            });
                        } else {
                            Logger.Warn($"Failed to find matching component for payload field '{payloadField.Name}' in uplink '{uplinkDto.Id}' of blueprint '{blueprintDto.Meta.Name}'!");

                            throw new Exception($"Failed to find matching component '{payloadField.Name}' for payload field!");
                        }
                    }

                    payloads.Add(miotyBlueprintPayload);
                } catch (Exception e) {
                    Logger.Error("Failed to convert MIOTY DTO into blueprint payloads!", e);
                }
            }

            return payloads.ToArray();
        }
    }
}
