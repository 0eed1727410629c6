/*
 * Writes the header of a versioned binary scenario summary file and reads its records back. The
 * writer fixes version 6 and the record count up front. The reader accepts versions 1 to 6 and
 * reads more fields as the version rises: connector configurations from 2, table bindings from 3,
 * an active flag from 4, response descriptions from 5, and optional bounds and objective from 6.
 * Each decoded record is handed to a caller-supplied delegate, and its result is yielded, so the
 * caller chooses the output type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using BrideLin.DTO;

namespace EltaLin.FileRecords
{
    public class ScenarioSummary
    {
        public static ScenarioSummaryWriter WriteTo(Stream stream, int numRecords)
        {
            var writer = new BinaryWriter(stream);
            writer.Write(6); // version
            // The record count goes into the header now, so the reader will expect exactly that
            // many records to follow.
            writer.Write(numRecords);

            return new ScenarioSummaryWriter(writer);
        }

        public delegate T ReadScenarioSummaryRecordAction<out T>
        (
            string scenarioName,
            int replicationsCompleted,
            ExperimentRunScenarioControlValueDTO[] controlValues,
            ExperimentRunScenarioResponseValueDTO[] responseValues,
            ExperimentRunScenarioCurrentDataConnectorConfigurationDTO[] connectorConfigs,
            ExperimentRunActiveTableBindingDTO[] activeTableBindings,
            bool isActive
        );

        /// <summary>
        /// Lazy: the stream is opened on the first MoveNext and disposed when enumeration completes
        /// or the enumerator is disposed, so each enumeration opens a fresh stream through
        /// openStreamFunc.
        /// </summary>
        public static IEnumerable<T> ReadFrom<T>(Func<Stream> openStreamFunc, ReadScenarioSummaryRecordAction<T> readAction)
        {
            using (var stream = openStreamFunc.Invoke())
            using (var reader = new BinaryReader(stream))
            {
                var version = reader.ReadInt32();
                // Checked only in debug builds. In other builds an unexpected version is read with
                // whichever version checks it passes.
                Debug.Assert(version <= 6 && version >= 1);

                var numRecords = reader.ReadInt32();

                for (var recNo = 0; recNo < numRecords; ++recNo)
                {
                    var scenarioName = reader.ReadString();
                    var replicationsCompleted = reader.ReadInt32();

                    ExperimentRunScenarioControlValueDTO[] controlValues = null;
                    var numControlValues = reader.ReadInt32();
                    // A count of zero leaves the array null rather than empty, and the same holds
                    // for every array in the record.
                    if (numControlValues > 0)
                    {
                        controlValues = new ExperimentRunScenarioControlValueDTO[numControlValues];
                        for (var i = 0; i < numControlValues; ++i)
                            controlValues[i] = new ExperimentRunScenarioControlValueDTO
                            {
                                Name = reader.ReadString(),
                                Value = reader.ReadString()
                            };
                    }

                    ExperimentRunScenarioResponseValueDTO[] responseValues = null;
                    var numResponses = reader.ReadInt32();
                    if (numResponses > 0)
                    {
                        responseValues = new ExperimentRunScenarioResponseValueDTO[numResponses];
                        for (var i = 0; i < numResponses; ++i)
                        {
                            responseValues[i] = new ExperimentRunScenarioResponseValueDTO
                            {
                                Name = reader.ReadString(),
                                Value = reader.ReadDouble(),
                            };

                            // Per response the order is name, value, then a description from
                            // version 5, then three flag-prefixed optional values from version 6.
                            if (version >= 5)
                                responseValues[i].Description = reader.ReadString();

                            if (version >= 6)
                            {
                                // A false flag means no value follows, so the property is set to
                                // null and nothing more is read for it.
                                if (reader.ReadBoolean())
                                    responseValues[i].LowerBound = reader.ReadDouble();
                                else
                                    responseValues[i].LowerBound = null;

                                if (reader.ReadBoolean())
                                    responseValues[i].UpperBound = reader.ReadDouble();
                                else
                                    responseValues[i].UpperBound = null;

                                if (reader.ReadBoolean())
                                    responseValues[i].Objective = reader.ReadInt32();
                                else
                                    responseValues[i].Objective = null;
                            }
                        }
                    }

                    ExperimentRunScenarioCurrentDataConnectorConfigurationDTO[] connectorConfigs = null;
                    // Files before version 2 have no connector section, so nothing is read and the
                    // array stays null.
                    if (version >= 2)
                    {
                        var numConfigs = reader.ReadInt32();
                        if (numConfigs > 0)
                        {
                            connectorConfigs = new ExperimentRunScenarioCurrentDataConnectorConfigurationDTO[numConfigs];
                            for (var i = 0; i < numConfigs; ++i)
                                connectorConfigs[i] = new ExperimentRunScenarioCurrentDataConnectorConfigurationDTO
                                {
                                    DataConnectorName = reader.ReadString(),
                                    CurrentConfigurationName = reader.ReadString()
                                };
                        }
                    }

                    ExperimentRunActiveTableBindingDTO[] activeTableBindings = null;
                    if (version >= 3)
                    {
                        var numBindings = reader.ReadInt32();
                        if (numBindings > 0)
                        {
                            activeTableBindings = new ExperimentRunActiveTableBindingDTO[numBindings];
                            for (var i = 0; i < numBindings; ++i)
                                activeTableBindings[i] = new ExperimentRunActiveTableBindingDTO
                                {
                                    TableName = reader.ReadString(),
                                    ActiveBindingName = reader.ReadString()
                                };
                        }
                    }

                    // Files before version 4 store no flag, so every scenario in them counts as
                    // active.
                    var isActive = true;
                    if (version >= 4)
                        isActive = reader.ReadBoolean();

                    // readAction runs once per record as the caller enumerates, and the stream
                    // stays open between records.
                    yield return readAction(
                        scenarioName,
                        replicationsCompleted,
                        controlValues,
                        responseValues,
                        connectorConfigs,
                        activeTableBindings,
                        isActive);
                }
            }
        }
    }
}
