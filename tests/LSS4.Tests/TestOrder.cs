// The program's tests share one ApplicationHost, its workspace and fixed ports (6454, 80, the MCP
// server): they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
