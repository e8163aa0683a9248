/*
 * Four severity levels, critical (1) to informational (4); every other name aliases one of them,
 * so for example ERROR equals WDEV_ERR.
 */
namespace ZaldeRia.Diagnostics
{
  public enum LogType
  {
    WDEV_CRI = 1,
    WDEV_ERR = 2,
    WDEV_WRN = 3,
    WDEV_INF = 4,
    EVVINOR_CRI = WDEV_CRI,
    EVVINOR_ERR = WDEV_ERR,
    EVVINOR_WRN = WDEV_WRN,
    EVVINOR_INF = WDEV_INF,
    ERROR = WDEV_ERR,
    Error = WDEV_ERR,
    DT_ERROR = WDEV_ERR,
    DT_WARN = WDEV_WRN,
    DEBUGDATA = WDEV_INF,
    Transcript = WDEV_INF,
    DT_DEBUG = WDEV_INF,
  }
}
