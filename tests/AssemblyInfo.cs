// The tests open windows and answer their dialogs from one message loop at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
