using Xunit;

// The program keeps its state in statics (SQLiteHelper.DbPath, UserUtil, UrlUtil.WebUrl), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
