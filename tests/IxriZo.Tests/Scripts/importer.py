# A table importer script: writes the imported rows of one table, or the list of all tables, as
# files in the data folder.
import os


def TableImporting(parameters, context):
    rows = int(parameters["Rows"])
    step = int(parameters["Step"])
    with open(os.path.join(context.DataFolder, context.TableName + ".csv"), "w") as f:
        f.write("Id,Quantity\n")
        for row in range(1, rows + 1):
            f.write("%d,%d\n" % (row, row * step))


def TablesImporting(parameters, context):
    with open(os.path.join(context.DataFolder, "tables.txt"), "w") as f:
        for name in sorted(parameters["Tables"].split(";")):
            f.write(name + "\n")
