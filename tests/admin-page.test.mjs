// The admin page, its five tabs, each tab's class created by name when it first opens.
import { test, before, after } from 'node:test';
import assert from 'node:assert/strict';
import { openAdmin } from './helpers/host.mjs';

let page, errors, close;
before(async () => {
  ({ page, errors, close } = await openAdmin());
});
after(() => close?.());

test('five tabs with Newsletter open first; each other tab is created once by name, then shown on every open', async () => {
  await page.waitForSelector('#News h2.Minion');
  assert.deepEqual(await page.locator('#TelteTixTabs > ul li').allTextContents(),
    ['Options', 'FunPlayLove', 'Homepage Slider', 'Newsletter', 'Clients']);
  assert.equal(await page.textContent('#TelteTixTabs li.ui-tabs-active'), 'Newsletter');
  assert.ok(await page.evaluate(() => TelteTix.TabNewsLetter.Instance.Frame[0].id === 'TabNewsLetter'));
  const tabs = ['TabOptions', 'TabFunPlayLove', 'TabHomePageSlider', 'TabReceipients'];
  await page.evaluate((tabs) => {
    window.calls = [];
    for (const n of tabs) {
      for (const m of ['InitTab', 'ShowTab']) {
        const p = TelteTix[n].prototype, f = p[m];
        p[m] = function (...a) {
          if (this.constructor === TelteTix[n]) calls.push(`${n}.${m}(${a[0] ? a[0][0].id : ''})`);
          return f.apply(this, a);
        };
      }
    }
  }, [...tabs, 'TabNewsLetter']);
  for (const t of [...tabs, 'TabNewsLetter', 'TabOptions']) {
    await page.click(`a[href="#${t}"]`);
    assert.ok(await page.locator(`#${t}`).isVisible());
  }
  assert.deepEqual(await page.evaluate(() => calls), 
    [...tabs.flatMap((t) => [`${t}.InitTab(${t})`, `${t}.ShowTab()`]), 'TabNewsLetter.ShowTab()', 'TabOptions.ShowTab()']);
  await page.waitForTimeout(1000);
  assert.deepEqual(errors, []);
});
