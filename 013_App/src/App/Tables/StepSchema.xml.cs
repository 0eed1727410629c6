namespace App.Tables
{
    abstract partial class StepBase
    {
    }
}
