namespace TELTATRO.ConsoleCatapultCompilerKit {

    public static class CatapultCompilerConsoleReturnCodes {
        // Build return codes

        // Didn't recieve enough build notifications so build failed
        public const int BuildTargetFailed = 1;

        // Didn't succeed in all required publications and publish failed...
        public const int PublishTargetFailed = 2;

        /// <summary>
        /// Lowest severity of the build codes; returned only when nothing failed.
        /// </summary>
        public const int CompletedWithWarnings = 3;

        public const int CompilerReportedErrors = 4;

        /*
        * 10002 - "Exception %s"
        * 10087 - "RaiseDeleteInvalidEvent: Exception encountered processing WM_USER_MOVIE_STATUS_EVENT event flag %u"
        * 10088 - "ExecuteScenes EvalTime: Exception encountered executing scene %s, frame %d, field %d"
        * 10089 - "ExecuteScenes Exception encountered executing scene %s, frame %d, field %d"
        * 10090 - RaiseCreateInvalidEvent: Exception encountered processing WM_USER_MOVIE_STATUS_EVENT event flag
        */
        public const int FailedImportFiles = 5;

        /*
        * 10000, - "Failed to load file \"<files>\""
        */
        public const int FailedFileLoad = 6;

        /*
        * 10001, - "Failed to open linked file \"%s\" within external layer \"%s\" "
        */
        public const int MissingLinkedFile = 7;


        //
        // Remaining numbers are to be used in normal
        // console applications that need to do something
        // other than build type things
        //

        // The first parameter, the project file, doesn't exist
        public const int ProjectFileDoesNotExist = 2006;

        /// <summary>
        /// 2006 and up cover setup failures before any build starts, so they never overlap the
        /// build codes.
        /// </summary>
        public const int BatchFileDoesNotExist = 2007;
        public const int TargetNotFound = 2010;


        /*
        *
        * Return codes for export project command
        *
        */
        public const int MissingExportProjectFiles = 3001;
        public const int ExportProjectFileOptionsError = 3002;
        public const int ExportProjectFailed = 3003;
        public const int ExportProjectDestinationNameNotSet = 3004;
        public const int ExportProjectDestinationPathNotSet = 3005;
        public const int ExportProjectTemplateNameNotSet = 3006;
        public const int ExportProjectTemplateFolderNotSet = 3007;
        public const int ExportProjectTargetPathNotSet = 3008;
        public const int ExportProjectTargetPathNotFound = 3009;
        public const int ExportProjectConditionalExpressionNotSet = 3010;
        public const int ExportProjectFileTagExpressionNotSet = 3011;
        public const int ExportProjectManualSelectionNoFiles = 3012;

    }
}
