/*
 * Declares an empty class with no fields or methods.
 */
namespace CrimsonUtility.Services;

public class GolemService
{
}
