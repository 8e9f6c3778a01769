/*
 * Plain record pairing an Id and a display Name with a MonthValue number.
 */
namespace Pos_dk.Models
{

    public class AccountantSentEmaiOptionModel 
    {
        public int Id { get; set; }
        public int MonthValue { get; set; }
        public string Name { get; set; }
    }


}
