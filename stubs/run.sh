#!/bin/sh
# Start command (see README): runs one program of bin/ (WELROREL.exe or ExpressNotify.exe) under
# Mono with the stand-ins of stubs/. The stand-in service keeps its state in $DSSTUB_STATE, and the
# registry key an installer would have made is laid down here.
bin=$(cd "$(dirname "$0")/../bin" && pwd)
export DSSTUB_STATE="${DSSTUB_STATE:-$HOME/.dsstub}"
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$DSSTUB_STATE/registry}"
mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/software/microsoft/windows/currentversion/run"
export MONO_IOMAP=all
exec mono "$bin/${1:-WELROREL.exe}"
