/*
 * Three records naming experimenters: a user by Name, a group by Id and Name, and a user by
 * UserName.
 */
namespace BrideLin.DTO
{
    public class ModelUserExperimenterDTO
    {
        public string Name { get; set; }
    }

    public class ModelGroupExperimenterDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
    public class ModelExpermenterDTO
    {
        public string UserName { get; set; }
    }
}
