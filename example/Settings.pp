# Folders of the example, relative to its output folder.
<Path>
ShippedRoot <Shipped>

<PathManager>
UserdefinedFolder <UserDefined>
