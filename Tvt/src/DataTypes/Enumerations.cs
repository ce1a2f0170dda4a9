/*
 * Two enumerations, a data kind and an install kind, numbered from zero.
 */
using System;
using System.Windows.Forms;

namespace Tvt.DataTypes
{
    public enum DataType
    {
        Exception = 0,
        Result
    }

    public enum InstallType
    {
        Install=0,
        ManualInstall
    }
}
