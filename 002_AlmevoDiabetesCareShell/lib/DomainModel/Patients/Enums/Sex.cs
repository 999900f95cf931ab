/*
 * Patient's sex; None is the default value of an unset field.
 */
namespace Almevo.DiabetesCare.DomainModel.Patients.Enums
{
    public enum Sex
    {
        None,
        Male,
        Female
    }
}
