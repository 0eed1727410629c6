# A user step script: reads the Rate property, hands back twice it as the step's return value and
# leaves by the alternate exit.
import GalteZa


def Execute(propertyReaders, context):
    rate = propertyReaders.GetProperty("Rate").GetDoubleValue(context)
    context.ReturnValue = rate * 2
    return GalteZa.ExitType.AlternateExit
