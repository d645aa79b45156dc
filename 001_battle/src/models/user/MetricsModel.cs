/*
 * Keeps the user's metrics in two lists and gives find-or-create access to them through two
 * indexers. The one-argument indexer looks up a simple counter by metric id. The two-argument
 * indexer looks up the per-index value inside an array metric. Neither indexer returns null: a
 * missing entry is created with value 0 and appended, so even a plain read can grow the lists.
 */
using System.Collections.Generic;

namespace models.user
{
    public class MetricsModel
    {
        public List<SimpleMetric> simpleMetrics = new List<SimpleMetric>();
        public List<ArrayMetric> arrayMetrics = new List<ArrayMetric>();

        /// <summary>
        /// Linear scan where the first entry with a matching id wins, so any later duplicate is
        /// never reached.
        /// </summary>
        public SimpleMetric this[int metricType]
        {
            get
            {
                foreach (var item in simpleMetrics)
                {
                    if (item.id == metricType)
                    {
                        return item;
                    }
                }
                var newValue = new SimpleMetric { id = metricType };
                simpleMetrics.Add(newValue);
                return newValue;
            }
        }

        /// <summary>
        /// Three outcomes: if metric and index are found, the stored entry is returned; if the
        /// metric is found but the index is missing, a new value is appended to it; if the metric
        /// is missing, a new ArrayMetric is created whose only value is the requested index. E.g.
        /// this[3, 7] on empty lists adds metric 3 holding index 7 and returns that entry.
        /// </summary>
        public ArrayMetricValue this[int metricType, int index]
        {
            get
            {
                foreach (var metric in this.arrayMetrics)
                {
                    if (metric.id == metricType)
                    {
                        foreach (var value in metric.values)
                        {
                            if (value.index == index)
                            {
                                return value;
                            }
                        }
                        var newValue = new ArrayMetricValue { index = index };
                        metric.values.Add(newValue);
                        return newValue;
                    }
                }
                var newMetric = new ArrayMetric
                {
                    id = metricType,
                    values = new List<ArrayMetricValue>(new ArrayMetricValue[] {
                            new ArrayMetricValue { index = index }
                        }
                    )
                };
                this.arrayMetrics.Add(newMetric);
                return newMetric.values[0];
            }
        }
    }

    public class SimpleMetric
    {
        public int id; // equals to MetricType
        public int value;
    }
}
