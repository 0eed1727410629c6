namespace Dorvetec.Packaging
{
    internal enum PackageFileKind
    {
        Unknown,
        Project,
        Library,
        Results,
        Template
    }
}
