# A user step script that fails while it runs.


def Execute(propertyReaders, context):
    raise ValueError("the buffer has no room left")
