// Stand-in for DevExpress (DevExpress.Data.Filtering): the criteria compiler that callers use to evaluate criteria.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DevExpress.Data.Filtering
{
    public class CriteriaCompilerAuxSettings
    {
    }

    public class CriteriaCompilerDescriptor
    {
    }

    public static class CustomCriteriaCompilerCore
    {
    }
}
