/*
 * Pairs a saleable item with a numeric score, both set through the constructor.
 */
using System;

namespace Fensatix.Core
{
    public class ResultItem
    {
        public ISaleable Item { get; set; }
        public Double Score { get; set; }
        public ResultItem(ISaleable item, Double score)
        {
            Item = item;
            Score = score;
        }
    }
}
