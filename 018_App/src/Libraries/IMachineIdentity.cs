namespace Libraries
{
    /// <summary>
    /// Machine data from GetMachineData on one computer is later checked with IsForThisMachine,
    /// which tells whether the hosting instance runs on this machine.
    /// </summary>
    public interface IMachineIdentity
    {
        /// <summary>
        /// String indicating any information that needs to be shared about this computer among other networked
        /// computers with the same file hosting provider running the same model at the same time.
        /// </summary>
        string GetMachineData();

        /// <summary>
        /// Determines if the machine data indicates that the file hosting provider instance is running on this computer.
        /// </summary>
        /// <param name="pMachineData">Machine identifying data returned through <see cref="GetMachineData"/></param>
        bool IsForThisMachine(string pMachineData);
    }
}
