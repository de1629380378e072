namespace IXVEVO.Driver.Tools.PrintManagement
{
    public class csvoperations
    {
        public csvoperations()
        {

        }
    }

}
