# Builds the four parts, the stand-ins and the tests; runs the tests and the controller under Mono.
CONFIG ?= Release
BIN := bin/$(CONFIG)/net48
NUGET := $(shell dotnet nuget locals global-packages --list 2>/dev/null | sed 's/^global-packages: //')
XUNIT := $(NUGET)/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe

CONTROLLER_DIR := LEDBarController/$(BIN)
TESTS_DIR := tests/LEDBar.Tests/$(BIN)
GAMING_CENTER_DIR := stubs/GamingCenter/$(BIN)
RUN_DIRS := $(CONTROLLER_DIR) $(TESTS_DIR) $(GAMING_CENTER_DIR)
STUB_ASSEMBLIES := stubs/System.Management/$(BIN)/System.Management.dll \
	stubs/PresentationCore/$(BIN)/PresentationCore.dll \
	stubs/PresentationFramework/$(BIN)/PresentationFramework.dll
NATIVE_NAMES := user32 WtsApi32 setupapi hid inpout32 MSILedDll

# The controller's working folder. Mono on Linux reads a Windows path such as
# C:\Program Files\WMIHook\WMIHookBtnFn\LEDSetting.xml as one file name, so the settings files
# land in the working folder under those names (the xunit runner works in the tests' folder).
RUN_DIR ?= run
MACHINE ?= $(CURDIR)/stubs/machine.txt

.PHONY: all build test run gaming-center clean

all: build

build:
	dotnet build LEDBar.sln -c $(CONFIG) -nologo -v q
	gcc -shared -fPIC -O2 -Wall -o stubs/libwinstub.so stubs/winstub.c -lX11 -lpthread
	for dir in $(RUN_DIRS); do \
		cp $(STUB_ASSEMBLIES) stubs/libwinstub.so stubs/LEDBarLibrary.dll.config $$dir/ && \
		for name in $(NATIVE_NAMES); do ln -sf libwinstub.so $$dir/lib$$name.so; done; \
	done
	cp "$(GAMING_CENTER_DIR)/Gaming Center.exe" $(TESTS_DIR)/

test: build
	rm -rf tests/work $(TESTS_DIR)/C:* && mkdir -p tests/work
	MONO_REGISTRY_PATH=$(CURDIR)/tests/work/registry LEDBAR_MACHINE=$(CURDIR)/stubs/machine.txt \
		LEDBAR_DEVICE_LOG=$(CURDIR)/tests/work/device.log \
		$(if $(DISPLAY),,xvfb-run -a) mono $(XUNIT) $(CURDIR)/$(TESTS_DIR)/LEDBar.Tests.dll -noshadow -parallel none -xml $(CURDIR)/tests/work/results.xml

# Starts the controller with the machine description $(MACHINE); the device log is $(RUN_DIR)/device.log.
run:
	mkdir -p $(RUN_DIR)
	cd $(RUN_DIR) && LEDBAR_MACHINE=$(MACHINE) LEDBAR_DEVICE_LOG=$(abspath $(RUN_DIR))/device.log \
		MONO_REGISTRY_PATH=$(abspath $(RUN_DIR))/registry mono $(CURDIR)/$(CONTROLLER_DIR)/LEDBarController.exe

# The Gaming Center stand-in: without ARGS it prints the messages it gets; ARGS="send MSG WPARAM"
# posts one message to the controller.
gaming-center:
	mono "$(CURDIR)/$(GAMING_CENTER_DIR)/Gaming Center.exe" $(ARGS)

clean:
	rm -rf */bin */obj stubs/*/bin stubs/*/obj tests/*/bin tests/*/obj tests/work stubs/libwinstub.so run
