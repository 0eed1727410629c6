# A table exporter script: writes the exported data sources of one scenario and replication into
# a file in the data folder.
import os


def Execute(parameters, context):
    name = "%s_%d.txt" % (context.ScenarioName, context.ReplicationNumber)
    with open(os.path.join(context.DataFolder, name), "w") as f:
        f.write(parameters["Header"] + "\n")
        for source in context.ExportedDataSources:
            f.write(source + "\n")
