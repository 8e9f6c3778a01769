/*
 * Id and name pair of one allergy product entry.
 */
namespace Pos_dk.Models
{
    public class AllergyProductModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
