/*
 * Loads entities lazily into a bindable list by date windows on a single DateTime field.
 * UpdateData fetches only the part of the requested window not loaded yet, plus a buffer on each
 * side twice the window's length. It also probes past and future with chunks of up to 50 ordered
 * rows, keeping the reached boundary dates in _minDate and _maxDate. Queried ranges are tracked in
 * _loadedRanges under a lock because querying runs inside Task.Run, and results are merged into
 * Data after the await, skipping duplicate __Id values. Setting a new Filter, or holding more than
 * 500 items at the start of an update, resets everything.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
  internal class EntityDateCache
  {
    private IQueryable<ERPViewEntity> _query;
    private string _fieldName;
    /// <summary>
    /// Ranges already queried; read and written from the worker task, so every access goes through
    /// a lock on this list.
    /// </summary>
    private List<DateTimeRange> _loadedRanges = new List<DateTimeRange>();
    /// <summary>
    /// Boundary dates reached by the chunk probes; MinValue or MaxValue means a probe returned
    /// fewer than _chunkSize rows, so nothing further exists that way.
    /// </summary>
    private DateTime? _minDate, _maxDate;
    private int _chunkSize = 50;

    private readonly ObservableBindingList<ERPViewEntity> _data;
    private CriteriaOperator _filter;

    public EntityDateCache(IQueryable<ERPViewEntity> query, string fieldName)
    {
      _query = query;
      _fieldName = fieldName;
      _data = new ObservableBindingList<ERPViewEntity>();
    }

    public ObservableBindingList<ERPViewEntity> Data => _data;

    public void Reset()
    {
      _data.Clear();
      lock (_loadedRanges)
        _loadedRanges.Clear();
      _maxDate = _minDate = null;
    }

    public async Task UpdateData(DateTime minDate, DateTime maxDate)
    {
      var loaded = new List<ERPViewEntity>();

      // The cache is discarded before loading once it passes 500 entities, which bounds memory;
      // the new window is then reloaded from scratch.
      if (_data.Count > 500)
        Reset();

      await Task.Run(delegate
      {
        // For example, a 10-day window gives a 20-day buffer on each side, so the buffer query
        // spans 50 days.
        var bufferTimeSpan = maxDate - minDate;
        bufferTimeSpan = new TimeSpan(bufferTimeSpan.Ticks * 2);

        DateTimeRange? beginRange = null, endRange = null;

        var closeAllRange = UnloadedRangesOfLoadedRange(new DateTimeRange(minDate, maxDate));
        // If the requested window is already fully covered, nothing is fetched: no buffer and no
        // probes.
        if (closeAllRange.IsEmpty) return;

        var minDateVal = minDate.Subtract(bufferTimeSpan);
        var maxDateVal = maxDate.Add(bufferTimeSpan);
        var bufferRange = UnloadedRangesOfLoadedRange(new DateTimeRange(minDateVal, maxDateVal));

        try
        {
          // Results go into a local list, and Data is touched only after the await.
          loaded.AddRange(GetEntities(bufferRange));

          if (_minDate == null || _minDate.Value >= minDateVal)
          {
            var includeRange = new DateTimeRange(DateTime.MinValue, minDateVal);
            includeRange = UnloadedRangesOfLoadedRange(includeRange);

            if (!includeRange.IsEmpty)
            {
              includeRange = new DateTimeRange(DateTime.MinValue, includeRange.End);
              var entities = GetEntities(includeRange,
                _chunkSize, false);
              // A full chunk means more rows may lie beyond, so the last row's date becomes the
              // new bound; a partial chunk means that side is exhausted.
              if (entities.Count() >= _chunkSize)
              {
                var entitiesArr = entities.ToArray();
                var firstEntityMax = (entitiesArr.LastOrDefault()).GetValue(_fieldName) as DateTime?;
                if (firstEntityMax != null && (_minDate == null || (firstEntityMax < _minDate)))
                {
                  _minDate = firstEntityMax;
                  includeRange = new DateTimeRange(firstEntityMax.Value.AddDays(1), includeRange.End);
                }

                loaded.AddRange(entitiesArr);
              }
              else
              {
                _minDate = DateTime.MinValue;
                loaded.AddRange(entities);
              }
            }
            beginRange = includeRange;
          }

          if (_maxDate == null || _maxDate.Value >= maxDateVal)
          {
            var includeRange = new DateTimeRange(maxDateVal, DateTime.MaxValue);
            includeRange = UnloadedRangesOfLoadedRange(includeRange);
            if (!includeRange.IsEmpty)
            {
              includeRange = new DateTimeRange(includeRange.Start, DateTime.MaxValue);
              var entities = GetEntities(includeRange, _chunkSize, true);
              if (entities.Count() >= _chunkSize)
              {
                var entitiesArr = entities.ToArray();
                var firstEntityMin = (entitiesArr.LastOrDefault()).GetValue(_fieldName) as DateTime?;

                if (firstEntityMin != null && (_maxDate == null || (firstEntityMin > _maxDate)))
                {
                  _maxDate = firstEntityMin;
                  includeRange = new DateTimeRange(includeRange.Start, firstEntityMin.Value.AddDays(-1));
                }

                loaded.AddRange(entitiesArr);
              }
              else
              {
                _maxDate = DateTime.MaxValue;
                loaded.AddRange(entities);
              }
            }
            endRange = includeRange;
          }
        }
        catch (Exception ex) { Logging.WriteException(ex); }

        lock (_loadedRanges)
        {
          _loadedRanges.Add(bufferRange);
          if (beginRange != null && beginRange.Value.IsEmpty)
            _loadedRanges.Add(beginRange.Value);
          if (endRange != null && endRange.Value.IsEmpty)
            _loadedRanges.Add(endRange.Value);
        }
      });

      // Duplicates are found by a linear scan of Data for each loaded entity, so overlapping
      // queries never add the same __Id twice.
      foreach (var entity in loaded)
        if (!Data.Any(a => a.__Id == entity.__Id))
          Data.Add(entity);
    }

    public CriteriaOperator Filter
    {
      get => _filter;
      set
      {
        // A changed filter clears the cache, because the loaded ranges were fetched under the old
        // filter.
        if (_filter != value)
        {
          _filter = value;
          Reset();
        }
      }
    }

    private IQueryable<ERPViewEntity> GetEntities(DateTimeRange range, int? take = null,
      bool? descending = null)
    {
      // Both range ends are inclusive, and any user filter is ANDed in front.
      var rangeFilter = CriteriaOperator.And(
        new BinaryOperator(_fieldName, range.Start, BinaryOperatorType.GreaterOrEqual),
        new BinaryOperator(_fieldName, range.End, BinaryOperatorType.LessOrEqual));

      if (_filter != null)
        rangeFilter = CriteriaOperator.And(_filter, rangeFilter);

      var retVal = _query.Where(rangeFilter);


      if (descending != null)
        retVal = retVal.OrderBy(_fieldName, !descending.Value);

      if (take != null)
        retVal = retVal.Take(take.Value);

      return retVal;
    }

    /// <summary>
    /// Subtracts loaded ranges from the request, returning one contiguous range. For example,
    /// request 1–10 with 5–12 loaded trims the end, giving 1–5.
    /// </summary>
    private DateTimeRange UnloadedRangesOfLoadedRange(DateTimeRange range)
    {
      var retval = range;
      List<DateTimeRange> loadedRanges;
      lock (_loadedRanges)
        loadedRanges = _loadedRanges.ToList();
      foreach (var loadRange in loadedRanges)
      {
        var intersect = loadRange.Intersect(retval, true);
        if (intersect.IsEmpty == false)
        {
          // A loaded range strictly inside the request cannot be cut out of a single range, so the
          // request is kept whole.
          if (retval.Start < loadRange.Start && retval.End > loadRange.End)
          {
            continue;
          }
          else if (retval.Start > loadRange.Start && retval.End < loadRange.End)
          {
            return DevExpress.Mvvm.DateTimeRange.Empty;
          }

          var rangeStart = retval.Start;
          var rangeEnd = retval.End;

          if (rangeEnd > loadRange.Start && rangeEnd <= loadRange.End)
            rangeEnd = loadRange.Start;
          if (rangeStart < loadRange.End && rangeStart >= loadRange.Start)
            rangeStart = loadRange.End;

          // The trimming left nothing, so the whole request is already loaded.
          if (rangeStart >= rangeEnd)
          {
            return DevExpress.Mvvm.DateTimeRange.Empty;
          }

          retval = new DateTimeRange(rangeStart, rangeEnd);
        }
      }
      return retval;
    }
  }
}
