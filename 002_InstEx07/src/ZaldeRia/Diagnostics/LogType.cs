namespace ZaldeRia.Diagnostics
{
  /// <summary>
  /// Lower values are more severe.
  /// </summary>
  public enum LogType
  {
    WDEV_CRI = 1,
    WDEV_ERR = 2,
    WDEV_WRN = 3,
    WDEV_INF = 4,
  }
}
