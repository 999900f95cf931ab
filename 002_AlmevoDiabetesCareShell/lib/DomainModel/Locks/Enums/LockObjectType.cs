/*
 * Kinds of object a Lock can hold; Patient is the only one.
 */
namespace Almevo.DiabetesCare.DomainModel.Locks.Enums
{
    public enum LockObjectType
    {
        Patient
    }
}
