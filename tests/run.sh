#!/usr/bin/env bash
# Builds the solution, then runs the tests of each part in a test process of its own: the parts load
# native libraries (two SQLite builds, GDAL, GStreamer, the DDS stand-in, gRPC) that must not share
# one Mono process. Prints one closing line: "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
# Windows sets NUMBER_OF_PROCESSORS, which 024's command queue reads; Linux does not.
export NUMBER_OF_PROCESSORS=$(nproc)
dotnet build NaviModel.sln -nologo -v q -clp:ErrorsOnly || exit 1
groups=$(xvfb-run -a dotnet test tests/Tests.csproj --no-build --list-tests 2>/dev/null \
  | sed -n 's/^ *\(Tests\.[A-Za-z0-9_]*\)\..*/\1/p' | sort -u)
passed=0; failed=0; broken=""
for g in $groups; do
  # OpenTK's window creation needs the entry assembly, which xunit's test AppDomain lacks under Mono.
  case $g in Tests.CaltaTecPart) extra="xUnit.AppDomain=denied" ;; *) extra="" ;; esac
  case $g in
    # The program reads its version from its entry file: the groups that open its main window run in the
    # small program that stands in its place (tests/ProgramRunner). Tests.Vellevan's debug command loads RovBridge.dll
    # from the install folder, the entry file's.
    # A group whose process hangs after a native crash (seen once in libgdiplus) fails after 20 minutes.
    Tests.NaviModelProgram|Tests.Jobs*|Tests.Vellevan) out=$(timeout 1200 xvfb-run -a mono --debug artifacts/bin/Tests/debug/NaviModelTestRunner.exe $g 2>&1) ;;
    *) out=$(xvfb-run -a dotnet test tests/Tests.csproj --no-build --filter "FullyQualifiedName~$g." -- $extra 2>&1) ;;
  esac
  rc=$?
  p=$(echo "$out" | sed -n 's/.*Passed: *\([0-9]*\),.*/\1/p' | tail -1)
  f=$(echo "$out" | sed -n 's/.*Failed: *\([0-9]*\),.*/\1/p' | tail -1)
  passed=$((passed + ${p:-0})); failed=$((failed + ${f:-0}))
  echo "$g: ${p:-0} passed, ${f:-0} failed"
  # A group whose process ended before its totals (an unhandled exception on another thread) failed too.
  if [ $rc -ne 0 ] || [ -z "$p" ]; then
    broken="$broken $g"
    echo "$out" | grep -E '\[FAIL\]|Error Message|Aborted|crashed|^  at Tests\.' -A3 | head -60
    [ -z "$p" ] && echo "$out" | tail -n 40
  fi
done
[ -n "$broken" ] && echo "failing groups:$broken"
echo "$passed passed, $failed failed"
[ -z "$broken" ]
