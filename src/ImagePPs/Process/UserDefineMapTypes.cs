/*
 * Selects which user map file an edit, clear or save targets.
 */
namespace Alsaren.ImagePPs.Process
{
    public enum UserDefineMapTypes
    {
        None = -1,
        FlowMap = 0,
        GrayMap = 1
    }
}
